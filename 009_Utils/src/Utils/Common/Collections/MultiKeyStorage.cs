/*
 * Keeps values reachable by either of two keys, using one dictionary per key type behind a single
 * lock object, plus a lazily built array of the first dictionary's values. Add, Clear and the
 * creating paths of GetOrAdd reset that array, so the next Values read rebuilds it. GetOrAdd links
 * a value found under one key to the other key and calls create only when neither key has a value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Utils.Common.Collections.Synchronized;

namespace Utils.Common.Collections
{
	public sealed class MultiKeyStorage<T1, T2, TValue>
	{
		readonly SyncRoot     _syncRoot = new SyncRoot();
		readonly Dictionary<T1,TValue> _dic1;
		readonly Dictionary<T2,TValue> _dic2;

		TValue[] _values;

		public MultiKeyStorage()
			: this(EqualityComparer<T1>.Default, EqualityComparer<T2>.Default)
		{
		}

		public MultiKeyStorage(IEqualityComparer<T1> firstComparer)
			: this(firstComparer, EqualityComparer<T2>.Default)
		{
		}

		public MultiKeyStorage(IEqualityComparer<T2> secondComparer)
			: this(EqualityComparer<T1>.Default, secondComparer)
		{
		}

		public MultiKeyStorage(IEqualityComparer<T1> firstComparer, IEqualityComparer<T2> secondComparer)
		{
			_dic1 = new Dictionary<T1,TValue>(firstComparer);
			_dic2 = new Dictionary<T2,TValue>(secondComparer);
		}

		public int Count
		{
			get { lock (_syncRoot) return _dic1.Count; }
		}

		public void Add(T1 first, T2 second, TValue value)
		{
			lock (_syncRoot)
			{
				_dic1.Add(first,  value);
				_dic2.Add(second, value);

				ClearCache();
			}
		}

		public TValue GetOrAdd(T1 first, T2 second, Func<TValue> create)
		{
			bool isNew;
			return GetOrAdd(first, second, create, out isNew);
		}

		public TValue GetOrAdd(T1 first, T2 second, Func<TValue> create, out bool isNew)
		{
			lock (_syncRoot)
			{
				isNew = false;

				// A null result is taken to mean the first key has no value.
				var value = _dic1.TryGetValue(first);

				if (value != null)
				{
					// The second key is linked only if it is free, so a second key already mapped
					// to another value keeps it. The cache stays because the first dictionary is
					// unchanged.
					if (!_dic2.ContainsKey(second))
						_dic2.Add(second, value);

					return value;
				}

				value = _dic2.TryGetValue(second);

				if (value == null)
				{
					value = _dic2.TryGetValue(second);

					if (value == null)
					{
						isNew = true;

						value = create();

						_dic2.Add(second, value);
					}
				}

				// Here the value came from the second key or from create, and the first key is
				// bound to it.
				_dic1.Add(first, value);

				ClearCache();

				return value;
			}
		}

		public TValue TryGetValue1(T1 key)
		{
			lock (_syncRoot)
				return _dic1.TryGetValue(key);
		}

		public TValue TryGetValue2(T2 key)
		{
			lock (_syncRoot)
				return _dic2.TryGetValue(key);
		}

		public void Clear()
		{
			lock (_syncRoot)
			{
				_dic1.Clear();
				_dic2.Clear();

				ClearCache();
			}
		}

		public TValue[] Values
		{
			get
			{
				lock (_syncRoot)
				{
					// Every caller gets the same cached array until a change resets it.
					return _values ?? (_values = _dic1.Values.ToArray());
				}
			}
		}

		void ClearCache()
		{
			_values = null;
		}
	}
}
