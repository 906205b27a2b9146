/*
 * Extension helpers that run a delegate while holding a collection's SyncRoot, so callers can make
 * several calls one atomic step.
 */
using System;

namespace Utils.Common.Collections.Synchronized
{
	public static class SyncCollectionExtensions
	{
		public static TOut Sync<T, TOut>(this ISyncCollection<T> collection, Func<ISyncCollection<T>, TOut> action)
		{
			lock (collection.SyncRoot)
				return action(collection);
		}

		public static TOut Sync<TKey, TValue, TOut>(this SyncDictionary<TKey, TValue> collection, Func<SyncDictionary<TKey, TValue>, TOut> action)
		{
			lock (collection.SyncRoot)
				return action(collection);
		}

		public static void Sync<T>(this ISyncCollection<T> collection, Action<ISyncCollection<T>> action)
		{
			lock (collection.SyncRoot)
				action(collection);
		}

		public static void Sync<TKey, TValue>(this SyncDictionary<TKey, TValue> dictionary, Action<SyncDictionary<TKey, TValue>> action)
		{
			lock (dictionary.SyncRoot)
				action(dictionary);
		}

		/// <summary>
		/// The dictionary's own TryGetValue and Add lock the object SyncRoot returns, which Monitor
		/// lets this thread re-enter. create runs inside the lock and only when the key is missing.
		/// </summary>
		public static TOut GetOrAdd<TIn, TOut>(this SyncDictionary<TIn, TOut> dictionary, TIn key, Func<TIn, TOut> create)
		{
			TOut result;

			lock (dictionary.SyncRoot)
			{
				if (dictionary.TryGetValue(key, out result))
					return result;

				result = create(key);
				dictionary.Add(key, result);
			}

			return result;
		}
	}
}
