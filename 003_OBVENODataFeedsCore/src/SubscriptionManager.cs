/*
 * Keeps a thread-shared map from each key to the set of values subscribed to it, where each change
 * builds a new set and swaps it in through AddOrUpdate. Removal matches values by reference, while
 * the key lookup by value uses the set's own equality.
 */
namespace OBVENO.DataFeedsCore
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Linq;

    using Utils.Common.Collections;

    public sealed class SubscriptionManager<TKey, TValue>
    {
        private readonly ConcurrentDictionary<TKey, HashSet<TValue>> subscribers = new ConcurrentDictionary<TKey, HashSet<TValue>>();

        public IEnumerable<TValue> Add(TKey key, TValue session)
        {
            // A new key gets a set holding only this session; otherwise the existing members plus
            // the session are copied into a new set, which is also returned.
            return this.subscribers.AddOrUpdate(key, _ => new HashSet<TValue> { session }, (_, value) => value.Concat(new[] { session }).ToSet());
        }

        public IEnumerable<TValue> Remove(TKey key, TValue session)
        {
            // An unknown key is still stored, mapped to an empty set.
            return this.subscribers.AddOrUpdate(key, _ => new HashSet<TValue>(), (_, value) => value.Where(item => !ReferenceEquals(item, session)).ToSet());
        }

        public void Remove(TValue value)
        {
            foreach (var key in this.subscribers.ToArray())
            {
                // Only keys whose snapshot set holds this exact instance are rewritten.
                if (!key.Value.All(item => !ReferenceEquals(item, value)))
                {
                    this.subscribers.AddOrUpdate(key.Key, _ => new HashSet<TValue>(), (_, set) => set.Where(item2 => !ReferenceEquals(item2, value)).ToSet());
                }
            }
        }

        public IEnumerable<TValue> Get(TKey key)
        {
            HashSet<TValue> value;
            if (this.subscribers.TryGetValue(key, out value))
            {
                return value;
            }

            return Enumerable.Empty<TValue>();
        }

        public IEnumerable<TKey> Get(TValue value)
        {
            return this.subscribers.Where(x => x.Value.Contains(value)).Select(x => x.Key).ToArray();
        }

        public IEnumerable<Tuple<TKey, TValue>> GetAll()
        {
            return this.subscribers.SelectMany(x => x.Value.Select(y => new Tuple<TKey, TValue>(x.Key, y))).ToArray();
        }
    }
}
