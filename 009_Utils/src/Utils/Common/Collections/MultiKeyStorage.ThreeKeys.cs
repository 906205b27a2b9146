/*
 * Stores each value under three keys by adding the first two to a two-key storage and the third to
 * a synchronized dictionary, each under its own lock; Count and Values come only from the two-key
 * storage.
 */
using System.Collections.Generic;

namespace Utils.Common.Collections
{
	using Common;
	using Collections.Synchronized;

	public sealed class MultiKeyStorage<T1,T2,T3,TValue>
	{
		readonly MultiKeyStorage<T1,T2,TValue> _store = new MultiKeyStorage<T1,T2,TValue>();
		readonly SyncDictionary<T3,TValue>     _dic   = new SyncDictionary<T3,TValue>();

		public MultiKeyStorage()
		{
		}

		public int Count
		{
			get { return _store.Count; }
		}

		public IEnumerable<TValue> Values
		{
			get { return _store.Values; }
		}

		public void Add(T1 first, T2 second, T3 third, TValue value)
		{
			_store.Add(first, second, value);
			_dic.  Add(third,        value);
		}

		public TValue TryGetValue1(T1 key)
		{
			return _store.TryGetValue1(key);
		}

		public TValue TryGetValue2(T2 key)
		{
			return _store.TryGetValue2(key);
		}

		/// <summary>
		/// A missing third key yields default(TValue).
		/// </summary>
		public TValue TryGetValue3(T3 key)
		{
			return _dic.TryGetValue(key);
		}
	}
}
