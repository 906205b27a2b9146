/*
 * Counts subscriptions per key and per value of a flags enum, so the same flag can be requested
 * several times and is released only when every request for it is removed. Add and Remove report
 * just the flags whose count crossed between zero and one. Callers can then act only on the first
 * subscribe and the last unsubscribe.
 */
namespace OBVENO.DataFeedsCore
{
	using System;
	using System.Collections.Generic;
	using System.Linq;

	using Utils.Common.Collections;
	using Utils.Common.Collections.Synchronized;

	public class SubscriptionCounter<T>
	{
		private readonly SyncDictionary<T, SyncDictionary<SubscriptionType, int>> _subscrptions = new SyncDictionary<T, SyncDictionary<SubscriptionType, int>>();

		public SubscriptionCounter()
		{
		}

		public SubscriptionType Add(T key, SubscriptionType type)
		{
			if (key == null)
				throw new ArgumentNullException(nameof(key));

			// Each enum value contained in type is counted separately: a first Add(k, A|B) returns
			// A|B, and a repeat of the same call returns None.
			var counters = this._subscrptions.GetOrAdd(key, k => new SyncDictionary<SubscriptionType, int>());
			var subscriptions = Enum.GetValues(typeof(SubscriptionType)).Cast<SubscriptionType>()
				.Where(u => ((int)type & (int)u) == (int)u && u != SubscriptionType.None).ToArray();
			var set = SubscriptionType.None;

			foreach (var subscriptionType in subscriptions)
			{
				int counter;

				// The lock keeps the read and the write of the count together for concurrent Add
				// calls on the same key.
				lock (counters.SyncRoot)
				{
					counters.TryGetValue(subscriptionType, out counter);
					counters[subscriptionType] = counter + 1;
				}

				if (counter == 0)
					set |= subscriptionType;
			}

			return set;
		}

		public SubscriptionType Remove(T key, SubscriptionType type)
		{
			var counters = this._subscrptions.TryGetValue(key);
			if (counters == null)
				return SubscriptionType.None;
			var unset = SubscriptionType.None;

			foreach (var subscriptionType in Enum.GetValues(typeof(SubscriptionType)).Cast<Enum>().Where(type.HasFlag).Cast<SubscriptionType>())
			{
				if (!counters.TryGetValue(subscriptionType, out var counter))
					counter = 0;

				counter--;

				// Counts never go below zero, and a flag that had no count is still reported in
				// the unset result.
				if (counter < 0)
					counter = 0;

				if (counter == 0)
				{
					counters.Remove(subscriptionType);
					unset |= subscriptionType;
				}
				else
					counters[subscriptionType] = counter;
			}

			// The key itself is dropped once its last counted flag is removed.
			if (counters.Count == 0)
				this._subscrptions.Remove(key);

			return unset;
		}

		public SubscriptionType Get(T key)
		{
			var counters = this._subscrptions.TryGetValue(key);
			if (counters == null)
				return SubscriptionType.None;

			return counters.Sync(c => c.Aggregate(SubscriptionType.None, (u, v) => u | v.Key));
		}

		public IDictionary<SubscriptionType, List<T>> Get(IEnumerable<T> keys)
		{
			var result = new Dictionary<SubscriptionType, List<T>>();

			foreach (var key in keys)
			{
				var subscription = this.Get(key);

				if (subscription == SubscriptionType.None)
					continue;

				// Keys are grouped by their full combined mask, so a key holding A and B is listed
				// under A|B, not under A and B separately.
				result.GetOrAdd(subscription, k => new List<T>()).Add(key);
			}

			return result;
		}

		public bool Check(T key, SubscriptionType subscription)
		{
			var counters = this._subscrptions.TryGetValue(key);

			if (counters == null)
				return false;

			// A combination that is not itself an enum value returns false even when each of its
			// parts is held.
			return counters.ContainsKey(subscription);
		}

		public T[] GetKeys()
		{
			return this._subscrptions.Keys.ToArray();
		}

		public void Clear()
		{
			this._subscrptions.Clear();
		}
	}
}
