/*
 * Wraps a Dictionary so each member takes one private lock, and keeps a lazily built array of
 * values that writes reset after leaving the lock. Enumeration returns an enumerator over a list
 * copied under the lock, so callers may iterate while others write. Keys and Values return the
 * dictionary's live collections rather than copies.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Utils.Common.Collections.Synchronized
{
	public class SyncDictionary<TKey, TValue> : IDictionary<TKey, TValue>, ISyncCollection<KeyValuePair<TKey, TValue>>
	{
		readonly object							_sync = new object();
		readonly IDictionary<TKey, TValue>		_base;
		TValue[]								_cache;
		
		public SyncDictionary()
			: this(EqualityComparer<TKey>.Default)
		{
		}

		public SyncDictionary(IEqualityComparer<TKey> keyComparer)
		{
			if (keyComparer == null)
				throw new ArgumentNullException("keyComparer");

			_base = new Dictionary<TKey, TValue>(keyComparer);
		}

		#region IEnumerable<KeyValuePair<TKey,TValue>> Members

		public	TValue[]	Cache
		{
			get
			{
				// Values takes the same lock again, which Monitor allows on one thread, so the
				// array is a consistent snapshot.
				lock (this.SyncRoot)
					return _cache ?? (_cache = Values.ToArray());
			}
		}

		void ClearCache()
		{
			_cache = null;
		}

		public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
		{
			lock (_sync)
				return new List<KeyValuePair<TKey, TValue>>(_base).GetEnumerator();
		}

		#endregion

		#region IEnumerable Members

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		#endregion

		#region ICollection<KeyValuePair<TKey,TValue>> Members

		public void Add(KeyValuePair<TKey, TValue> item)
		{
			lock (_sync)
				_base.Add(item.Key, item.Value);

			ClearCache();
		}

		public void Clear()
		{
			lock (_sync)
				_base.Clear();

			ClearCache();
		}

		public bool Contains(KeyValuePair<TKey, TValue> item)
		{
			lock (_sync)
				return _base.Contains(item);
		}

		public void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex)
		{
			lock (_sync)
				_base.CopyTo(array, arrayIndex);
		}

		/// <summary>
		/// Removes only when both key and value match; the cache is reset even if nothing was
		/// removed.
		/// </summary>
		public bool Remove(KeyValuePair<TKey, TValue> item)
		{
			bool result;

			lock (_sync)
				result = _base.Remove(item);

			ClearCache();

			return result;
		}

		public int Count
		{
			get { lock (_sync) return _base.Count; }
		}

		public bool IsReadOnly
		{
			get { lock (_sync) return _base.IsReadOnly; }
		}

		#endregion

		#region IDictionary<TKey,TValue> Members

		public bool ContainsKey(TKey key)
		{
			lock (_sync)
				return _base.ContainsKey(key);
		}

		public void Add(TKey key, TValue value)
		{
			lock (_sync)
				_base.Add(key, value);

			ClearCache();
		}

		public bool Remove(TKey key)
		{
			bool result;

			lock (_sync)
				result = _base.Remove(key);

			ClearCache();

			return result;
		}

		public bool TryGetValue(TKey key, out TValue value)
		{
			lock (_sync)
				return _base.TryGetValue(key, out value);
		}

		/// <summary>
		/// A missing key gives default(TValue), e.g. null or 0, so a stored default looks the same
		/// as absence.
		/// </summary>
		public TValue TryGetValue(TKey key)
		{
			TValue result;

			return TryGetValue(key, out result) ? result : default(TValue);
		}

		/// <summary>
		/// create runs inside the lock and only on a miss, so two threads can't both create a value
		/// for one key. A hit returns early without resetting the cache.
		/// </summary>
		public	TValue		GetOrAdd(TKey key, Func<TKey,TValue> create)
		{
			TValue value;
			lock (_sync)
			{
				if (_base.TryGetValue(key, out value))
					return value;

				value = create(key);
				_base.Add(key, value);
			}

			ClearCache();

			return value;
		}

		/// <summary>
		/// Gets item using specified <paramref name="key"/> and removes it.
		/// </summary>
		public TValue TryGetAndRemove(TKey key)
		{
			// Lookup and removal share one lock, so only one caller receives a given entry. A miss
			// returns default(TValue) and leaves the cache alone.
			TValue value;
			lock (_sync)
			{
				if (!_base.TryGetValue(key, out value))
					return default(TValue);

				_base.Remove(key);
			}

			ClearCache();

			return value;
		}

		/// <summary>
		/// Adds a key/value pair to the Dictionary if the key does not already exist
		/// </summary>
		public bool TryAdd(TKey key, TValue value)
		{
			// Returns false for an existing key instead of throwing as Add does.
			lock (_sync)
			{
				if (_base.ContainsKey(key))
					return false;

				_base.Add(key, value);
			}

			ClearCache();

			return true;
		}

		public TValue this[TKey key]
		{
			get { lock (_sync) return _base[key]; }
			// Inserts or overwrites, then resets the cache outside the lock.
			set { lock (_sync) _base[key] = value; ClearCache(); }
		}

		public ICollection<TKey> Keys
		{
			get { lock (_sync) return _base.Keys; }
		}

		public ICollection<TValue> Values
		{
			get { lock (_sync) return _base.Values; }
		}

		#endregion

		public object SyncRoot
		{
			get { return _sync; }
		}
	}
}
