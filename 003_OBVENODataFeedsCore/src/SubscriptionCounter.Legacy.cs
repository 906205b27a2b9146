/*
 * Keeps per-security reference counts for each subscription flag, so callers subscribe or
 * unsubscribe with the feed only on the first add or the last remove. Add and Remove split a
 * combined flag value into single flags and return just those whose count moved from or to zero.
 * The counts live in nested SyncDictionary instances.
 */
namespace OBVENO.DataFeedsCore
{
	using System;
	using System.Collections.Generic;
	using System.Linq;

	using OBVENO.Common;
	using OBVENO.Common.Collections;

	public class SubscriptionCounter
	{
		private readonly SyncDictionary<Security, SyncDictionary<SubscriptionType, int>> _map = new SyncDictionary<Security, SyncDictionary<SubscriptionType, int>>();

		public SubscriptionCounter()
		{
		}

		public SubscriptionType Add(Security security, SubscriptionType type)
		{
			if (security == null)
				throw new ArgumentNullException("security");

			var subscriptions = this._map.SafeGet(security, c => new SyncDictionary<SubscriptionType, int>());

			// This splits the combined value into its individual flags and leaves out None.
			var subs = Enum.GetValues(typeof(SubscriptionType))
				.Cast<SubscriptionType>()
				.Where(c => (type & c) == c && c != SubscriptionType.None)
				.ToArray();

			var result = SubscriptionType.None;

			foreach (var s in subs)
			{
				int count;

				lock (subscriptions.SyncRoot)
				{
					subscriptions.TryGetValue(s, out count);
					subscriptions[s] = count + 1;
				}

				// The count is read before the increment, so adding Ticks twice returns Ticks and
				// then None.
				if (count == 0)
				{
					result |= s;
				}
			}

			return result;
		}

		public SubscriptionType Remove(Security security, SubscriptionType type)
		{
			var subscriptions = this._map.TryGetValue(security);

			if (subscriptions == null)
				return SubscriptionType.None;

			var subs = Enum
				.GetValues(typeof(SubscriptionType))
				.Cast<Enum>()
				.Where(type.HasFlag)
				.Cast<SubscriptionType>();

			var result = SubscriptionType.None;

			foreach (var sub in subs)
			{
				int count;

				if (!subscriptions.TryGetValue(sub, out count))
					count = 0;

				// The count is clamped at zero, and a flag that reaches zero is removed and
				// reported as no longer needed.
				count--;

				if (count < 0)
					count = 0;

				if (count == 0)
				{
					subscriptions.Remove(sub);
					result |= sub;
				}
				else
					subscriptions[sub] = count;
			}

			// A security is dropped once its last flag is gone, so GetSecurities lists only
			// securities that still hold counts.
			if (subscriptions.Count == 0)
				this._map.Remove(security);

			return result;
		}

		public SubscriptionType Get(Security security)
		{
			var subscriptions = this._map.TryGetValue(security);

			if (subscriptions == null)
				return SubscriptionType.None;

			return subscriptions.Sync(c => c.Aggregate(SubscriptionType.None, (s, c2) => s | c2.Key));
		}

		public bool Check(Security security, SubscriptionType subscription)
		{
			var subscriptions = this._map.TryGetValue(security);

			if (subscriptions == null)
				return false;

			// The keys are the single flags stored by Add, so a combined value only matches if
			// that exact value is a key.
			return subscriptions.ContainsKey(subscription);
		}

		public Security[] GetSecurities()
		{
			return this._map.Keys.ToArray();
		}
	}
}
