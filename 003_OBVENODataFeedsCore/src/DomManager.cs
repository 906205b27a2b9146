/*
 * Keeps an order book in two copies, a full book of every price level received and a head book cut
 * to DepthLevelsCount levels per side, and reports which head levels each update changed. Update
 * applies each incoming level to the full book, then either mirrors it straight into the head when
 * there is no limit, or lets the head change only levels it already holds and flags a side for
 * rebuild when a level enters or leaves. CopyTo then rebuilds flagged sides from the full book and
 * trims levels past the depth. Both books and the flags are guarded by SyncRoot, which the
 * snapshot properties also take.
 */
using Utils.Common;

namespace OBVENO.DataFeedsCore
{
    using System;
using System.Collections.Generic;
using System.Linq;

public class DomManager<TMarketDepth> where TMarketDepth : class, IMarketDepth
{
	/// <summary>
	/// Zero or negative means no limit; Update clamps it with Math.Max and reads it under the lock,
	/// but the setter itself takes no lock.
	/// </summary>
	private int _depthLevelsCount;

	/// <summary>
	/// Full book: every level with non-zero volume, keyed by price per side.
	/// </summary>
	private readonly BidAsk<TMarketDepth> _current = new BidAsk<TMarketDepth>();

	/// <summary>
	/// Depth-limited view built from _current; the snapshot properties read only this one.
	/// </summary>
	private readonly BidAsk<TMarketDepth> _head = new BidAsk<TMarketDepth>();

	private readonly SyncRoot _syncRoot = new SyncRoot();

	public SyncRoot SyncRoot
	{
		get
		{
			return this._syncRoot;
		}
	}

	public int DepthLevelsCount
	{
		get
		{
			return this._depthLevelsCount;
		}
		set
		{
			this._depthLevelsCount = value;
		}
	}

	public TMarketDepth[] Asks
	{
		get
		{
			// The array is built under the lock, so callers can enumerate it while Update keeps
			// changing the book.
			lock (this._syncRoot)
			{
				return this._head.GetAsks().ToArray<TMarketDepth>();
			}
		}
	}

	public TMarketDepth[] Bids
	{
		get
		{
			lock (this._syncRoot)
			{
				return this._head.GetBids().ToArray<TMarketDepth>();
			}
		}
	}

	public TMarketDepth[] All
	{
		get
		{
			lock (this._syncRoot)
			{
				// Asks come first, then bids, each in its side's sort order.
				return this._head.GetAsks().Concat(this._head.GetBids()).ToArray<TMarketDepth>();
			}
		}
	}

	public void Clear()
	{
		lock (this._syncRoot)
		{
			this._current.Clear();
			this._head.Clear();
		}
	}

	public IReadOnlyCollection<TMarketDepth> Update(IReadOnlyCollection<TMarketDepth> depths)
	{
		if (depths == null)
		{
			throw new ArgumentNullException(nameof(depths));
		}
		List<TMarketDepth> changes;
		int depth;
		lock (_syncRoot)
		{
			depth = Math.Max(DepthLevelsCount, 0);
			bool isLimited = depth > 0;
			changes = new List<TMarketDepth>();
			// A change of DepthLevelsCount since the last call forces both head sides to be
			// rebuilt for the new depth before the batch is applied.
			if (_head.DepthCount() != depth)
			{
				_head.CopyTo(_current, depth, changes);
			}
			foreach (TMarketDepth item in depths)
			{
				_current.Update(item);
				// Without a limit the head equals the full book, so every item is reported as it
				// came in.
				if (!isLimited)
				{
					changes.Add(item);
					_head.Update(item);
				}
				else
				{
					// With a limit the head only updates or removes levels it holds; a new level
					// or a removal sets the side's rebuild flag.
					_head.Update(item, changes);
				}
			}
			// Rebuilds flagged sides so the head again holds the first depth levels of the full
			// book, adding those changes to the list.
			_head.CopyTo(_current, depth, changes);
			return changes;
		}
	}

    private sealed class BidAsk<T> where T : class, IMarketDepth
    {
        /// <summary>
        /// Set when this side gained or lost a level in a limited update; cleared by CopyTo after
        /// the rebuild.
        /// </summary>
        private bool _askCalculated;

        private bool _bidCalculated;

        /// <summary>
        /// Depth the head was last built for; starts at 0, which matches the unlimited setting.
        /// </summary>
        private int _depthCount;

        private readonly SortedDictionary<decimal, T> _asks = new SortedDictionary<decimal, T>(MarketDepthComparer.Ascending);

        private readonly SortedDictionary<decimal, T> _bids = new SortedDictionary<decimal, T>(MarketDepthComparer.Descending);

        public IEnumerable<T> GetAsks()
        {
            return this._asks.Values;
        }

        public IEnumerable<T> GetBids()
        {
            return this._bids.Values;
        }

        public T TopAsk()
        {
            return Enumerable.FirstOrDefault<T>(this.GetAsks());
        }

        public T TopBid()
        {
            return Enumerable.FirstOrDefault<T>(this.GetBids());
        }

        public int AskCount()
        {
            return this._asks.Count;
        }

        public int BidCount()
        {
            return this._bids.Count;
        }

        public int DepthCount()
        {
            return this._depthCount;
        }

        public void Clear()
        {
            this._bids.Clear();
            this._asks.Clear();
        }

        /// <summary>
        /// Used on the full book: volume 0 deletes the price level, anything else inserts or
        /// replaces it.
        /// </summary>
        public void Update(T item)
        {
            if (item == null)
            {
                throw new ArgumentNullException(StringHelper.Get("EA0036F0DAA29ACF999C5FF8BBA81B3F", 0x3));
            }
            SortedDictionary<decimal, T> sortedDictionary = item.IsBid ? this._bids : this._asks;
            decimal price = item.Price;
            if (item.Volume == 0M)
            {
                sortedDictionary.Remove(price);
                return;
            }
            sortedDictionary[price] = item;
        }

        public void Update(T item, ICollection<T> changes)
        {
            if (item == null)
            {
                throw new ArgumentNullException(StringHelper.Get("EA0036F0DAA29ACF999C5FF8BBA81BAC", 0xE));
            }
            SortedDictionary<decimal, T> sortedDictionary = item.IsBid ? this._bids : this._asks;
            decimal price = item.Price;
            // Non-zero volume at a price the head lacks is not reported here, since it may fall
            // outside the depth; the rebuild decides.
            if (item.Volume != 0M)
            {
                if (!sortedDictionary.ContainsKey(price))
                {
                    this.UpdateChanges(item);
                    return;
                }
                sortedDictionary[price] = item;
                changes.Add(item);
                return;
            }
            else
            {
                // Removing a price the head does not hold is ignored, as that level lies beyond
                // the depth.
                if (!sortedDictionary.Remove(price))
                {
                    return;
                }
                changes.Add(item);
                // The removal frees a slot, which the rebuild fills with the next level from the
                // full book.
                this.UpdateChanges(item);
                return;
            }
        }

        public void CopyTo(BidAsk<T> current, int depthCount, ICollection<T> changes)
        {
            // A side is rebuilt when flagged or when depthCount differs from the depth last used.
            if (this._askCalculated || !(this._depthCount == depthCount))
            {
                BidAsk<T>.CalculateHead(this._asks, current.GetAsks(), depthCount, changes);
            }
            if (this._bidCalculated || !(this._depthCount == depthCount))
            {
                BidAsk<T>.CalculateHead(this._bids, current.GetBids(), depthCount, changes);
            }
            this._depthCount = depthCount;
            this._askCalculated = false;
            this._bidCalculated = false;
        }

        private void UpdateChanges(T item)
        {
            if (item.IsBid)
            {
                this._bidCalculated = true;
                return;
            }
            this._askCalculated = true;
        }

        private static void CalculateHead(SortedDictionary<decimal, T> headSide, IEnumerable<T> currentSide, int depth, ICollection<T> changes)
        {
            var added = new List<T>();
            int taken = 0;
            // Depth 0 means no limit.
            int limit = (depth > 0) ? depth : int.MaxValue;
            foreach (T value in currentSide)
            {
                // Post-increment: with limit 2 the first two items pass and the third breaks.
                if (taken++ >= limit)
                {
                    break;
                }
                decimal price = value.Price;
                T existing;
                // A level already in the head with equal volume is left out of changes; when
                // TryGetValue fails existing is null, which marks the level as new to this batch.
                if (!headSide.TryGetValue(price, out existing) || existing.Volume != value.Volume)
                {
                    if (existing == null)
                        added.Add(value);
                    headSide[price] = value;
                    changes.Add(value);
                }
            }
            // Example: depth 2, head holds A and C, full book ordered A, B, C after B arrives: B
            // is added and reported, the head has three levels, and C is dropped and reported with
            // volume 0.
            if (headSide.Count > limit)
            {
                BidAsk<T>.MoveOutOfDepth(headSide, limit, changes, added);
            }
        }

        /// <summary>
        /// Levels beyond depth are removed and reported as copies with volume 0, so the caller can
        /// delete them. A level that was added earlier in the same batch is dropped from changes
        /// instead, so it is never reported at all; one changed earlier in the batch is reported with
        /// volume 0 like any other.
        /// </summary>
        private static void MoveOutOfDepth(SortedDictionary<decimal, T> headSide, int depth, ICollection<T> changes, ICollection<T> added)
        {
            // Skip(depth) yields the levels past the limit; ToArray materialises them so the loop
            // can remove from headSide while iterating.
            foreach (T t in Enumerable.ToArray<T>(Enumerable.Skip<T>(headSide.Values, depth)))
            {
                T value = t.MemberwiseClone<T>();
                value.Volume = 0M;
                headSide.Remove(t.Price);
                // changes.Remove(t) runs for every dropped level, so an earlier report of it is
                // always taken out before any zero-volume entry is added.
                if (!changes.Remove(t) || !added.Contains(t))
                {
                    changes.Add(value);
                }
            }
        }
    }
}
}
