using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Utils.Common.Collections.Synchronized;

namespace Utils.Common.Collections
{
    //helpers for dictionaries
    public static class DictionaryExtensions
    {
		/// <summary>
		/// Get value by key from dictionary.
		/// </summary>
		/// <typeparam name="TIn">Type of key.</typeparam>
		/// <typeparam name="TOut">Type of value.</typeparam>
		/// <param name="dictionary">Collection for searching.</param>
		/// <param name="key">Key to search.</param>
		/// <returns>Value from dictionary.</returns>
        public static TOut TryGetValue<TIn, TOut>(this IDictionary<TIn, TOut> dictionary, TIn key)
        {
            if (dictionary == null)
            {
                throw new ArgumentNullException("dictionary");
            }

            // A missing key gives default(TOut), the same as a stored default such as 0 or null.
            TOut result;
            return !dictionary.TryGetValue(key, out result) ? default(TOut) : result;
        }

	    /// <summary>
	    /// Linear scan by Equals; returns the key of the first matching pair in enumeration order,
	    /// or default(TIn) when none matches.
	    /// </summary>
	    public static TIn TryGetKeyByValue<TIn, TOut>(this IDictionary<TIn, TOut> dictionary, TOut value)
	    {
		    if (dictionary == null)
		    {
			    throw new ArgumentNullException("dictionary");
		    }

			var pair = dictionary.FirstOrDefault(c => Equals(c.Value, value));
			
		    // A real match equal to the empty pair has the default key anyway, so the result is
		    // the same.
		    return Equals(pair, default(KeyValuePair<TIn, TOut>)) ? default(TIn) : pair.Key;
	    }

		/// <summary>
		/// Check values in dictionary with key, and adds new value if not.
		/// </summary>
		/// <typeparam name="TIn">Key type.</typeparam>
		/// <typeparam name="TOut">Value type.</typeparam>
		/// <param name="dictionary">Collection of search.</param>
		/// <param name="key">Value key.</param>
		/// <param name="create">Delegate for new value creation.</param>
		/// <returns>Value from dictionary or new value.</returns>
		public static TOut GetOrAdd<TIn, TOut>(this IDictionary<TIn, TOut> dictionary, TIn key, Func<TIn, TOut> create)
		{
			// isNew is not needed by this overload and is dropped.
			var isNew = false;

			return dictionary.GetOrAdd(key, create, out isNew);
		}

        public static TOut GetOrAdd<TIn, TOut>(this IDictionary<TIn, TOut> dictionary, TIn key) where TOut : new()
        {
            var isNew = false;

            return dictionary.GetOrAdd(key, _ => new TOut(), out isNew);
        }

		/// <summary>
		/// Check values in dictionary with key, and adds new value if not.
		/// </summary>
		/// <typeparam name="TIn">Key type.</typeparam>
		/// <typeparam name="TOut">Value type.</typeparam>
		/// <param name="dictionary">Collection of search.</param>
		/// <param name="key">Value key.</param>
		/// <param name="create">Delegate for new value creation.</param>
		/// <param name="isNew">If value from dictionary returned - <c>false</c>. If value from create, and added to dictionary returned - <c>true</c>.</param>
		/// <returns>Value from dictionary or new value.</returns>
		public static TOut GetOrAdd<TIn, TOut>(this IDictionary<TIn, TOut> dictionary, TIn key, Func<TIn, TOut> create, out bool isNew)
		{
			if (dictionary == null)
			{
				throw new ArgumentNullException("dictionary");
			}

			isNew = false;

			TOut value;

			if (dictionary.TryGetValue(key, out value))
				return value;

			// create runs only when the key is absent; if it throws, nothing is added and isNew
			// stays false.
			value = create(key);
			
			isNew = true;
		    // Add, not the indexer: if create itself stored the key, this throws
		    // ArgumentException.
		    dictionary.Add(key, value);

		    return value;
		}

		/// <summary>
		/// Check values in dictionary with key, and adds new value if not.
		/// </summary>
		/// <typeparam name="TIn">Key type.</typeparam>
		/// <typeparam name="TOut">Value type.</typeparam>
		/// <param name="dictionary">Collection of search.</param>
		/// <param name="key">Value key.</param>
		/// <returns>Value from dictionary or new value.</returns>
		public static TOut GetOrAdd<TIn, TOut>(this SyncDictionary<TIn, TOut> dictionary, TIn key) where TOut : new()
		{
			if (dictionary == null)
			{
				throw new ArgumentNullException("dictionary");
			}

			return dictionary.GetOrAdd(key, _ => new TOut());
		}

		/// <summary>
		/// Check values in dictionary with key, and adds new value if not.
		/// </summary>
		/// <typeparam name="TIn">Key type.</typeparam>
		/// <typeparam name="TOut">Value type.</typeparam>
		/// <param name="dictionary">Collection of search.</param>
		/// <param name="key">Value key.</param>
		/// <param name="create">Delegate for new value creation.</param>
		/// <param name="isNew">If value from dictionary returned - <c>false</c>. If value from create, and added to dictionary returned - <c>true</c>.</param>
		/// <returns>Value from dictionary or new value.</returns>
		public static TOut GetOrAdd<TIn, TOut>(this SyncDictionary<TIn, TOut> dictionary, TIn key, Func<TIn, TOut> create, out bool isNew) where TOut : new()
		{
			if (dictionary == null)
			{
				throw new ArgumentNullException("dictionary");
			}

			if (create == null)
			{
				throw new ArgumentNullException("create");
			}

			var wasCreated = false;

			// The wrapper records whether this call's delegate ran, so isNew is true only when
			// SyncDictionary.GetOrAdd invoked it.
			var value = dictionary.GetOrAdd(key, k =>
			{
				wasCreated = true;
				return create(k);
			});

			isNew = wasCreated;

			return value;
		}

		/// <summary>
		/// Try to remove value from dictionary.
		/// </summary>
		/// <typeparam name="TIn">Key type.</typeparam>
		/// <typeparam name="TOut">Value type.</typeparam>
		/// <param name="dictionary">Collection for removing.</param>
		/// <param name="key">Key of value for removing.</param>
		/// <returns>Value (if exists) from dictionary.</returns>
		public static TOut TryGetAndRemove<TIn, TOut>(this IDictionary<TIn, TOut> dictionary, TIn key)
		{
			if (dictionary == null)
			{
				throw new ArgumentNullException("dictionary");
			}

			TOut val;

			// The lookup and Remove are one step only against other code that locks this same
			// dictionary instance.
			lock (dictionary)
			{
				// A missing key gives default(TOut), the same as a removed stored default.
				if (!dictionary.TryGetValue(key, out val))
					return default(TOut);

				dictionary.Remove(key);
			}

			return val;
		}

		/// <summary>
		/// Try to add key value pair to dictionary.
		/// </summary>
		/// <typeparam name="TIn">Key type.</typeparam>
		/// <typeparam name="TOut">Value type.</typeparam>
		/// <param name="dictionary">Collection for adding.</param>
		/// <param name="key">Key of value for adding.</param>
		/// <param name="value">Value for adding.</param>
		/// <returns>Is key-value pair added to collection.</returns>
		public static bool TryAdd<TIn, TOut>(this IDictionary<TIn, TOut> dictionary, TIn key, TOut value)
		{
			if (dictionary == null)
			{
				throw new ArgumentNullException("dictionary");
			}

			// An existing key is left with its old value.
			if (dictionary.ContainsKey(key))
				return false;

			dictionary.Add(key, value);
			return true;
		}

		/// <summary>
		/// Add value to value in dictionary.
		/// </summary>
		/// <typeparam name="TKey">Type of keys.</typeparam>
		/// <param name="dictionary">Dictionary that contains specified key.</param>
		/// <param name="key">Specified key.</param>
		/// <param name="value">Added value.</param>
		/// <returns>Added value.</returns>
		public static decimal IncrementValue<TKey>(this IDictionary<TKey, decimal> dictionary, TKey key, decimal value)
		{
            if (dictionary == null)
            {
                throw new ArgumentNullException("dictionary");
            }

            // A missing key counts as 0; e.g. adding 2.5 to an absent key stores 2.5, and adding 1
            // then stores 3.5. A sum beyond the decimal range throws OverflowException.
            var currValue = dictionary.TryGetValue(key) + value;
            dictionary[key] = currValue;

			// Returns the amount added, not the new total.
			return value;
		}

		/// <summary>
		/// Add value to value in dictionary.
		/// </summary>
		/// <typeparam name="TKey">Type of keys.</typeparam>
		/// <param name="dictionary">Dictionary that contains specified key.</param>
		/// <param name="key">Specified key.</param>
		/// <param name="value">Added value.</param>
		/// <returns>Added value.</returns>
		public static int IncrementValue<TKey>(this IDictionary<TKey, int> dictionary, TKey key, int value)
		{
			if (dictionary == null)
			{
				throw new ArgumentNullException("dictionary");
			}

			// A missing key counts as 0. In the default unchecked context a sum past int.MaxValue
			// wraps to a negative number.
			var currValue = dictionary.TryGetValue(key) + value;
			dictionary[key] = currValue;

			// Returns the amount added, not the new total.
			return value;
		}
	}
}
