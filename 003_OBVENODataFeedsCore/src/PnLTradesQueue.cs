/*
 * Computes realized profit and loss from a stream of trades by FIFO matching. A non-zero starting
 * open volume is first worked off by trades without producing PnL; once it reaches zero or flips
 * sign the class switches to open-only mode. From then on every trade, or the part past the flip,
 * goes to StorePnlAndCalculate, which nets it against the oldest opposite trades in the queue and
 * returns the profit of the matched part.
 */
namespace OBVENO.DataFeedsCore
{
using System;
using System.Collections.Generic;

public sealed class PnLTradesQueue
{
	private decimal _openVolume;

	/// <summary>
	/// True once there is no starting position left to work off.
	/// </summary>
	private bool _isOnlyOpen;

	private readonly Queue<PnLTradesQueue.PnLTradeItem> _pnLItems = new Queue<PnLTradesQueue.PnLTradeItem>();

	public PnLTradesQueue(decimal openVolume)
	{
		this._openVolume = openVolume;
		this._isOnlyOpen = (openVolume == 0m);
	}

	public decimal Add(MyTrade trade)
	{
		PnLTradesQueue.PnLTradeItem pnLTradeItem = null;
		if (this._isOnlyOpen)
		{
			pnLTradeItem = new PnLTradesQueue.PnLTradeItem
			{
				IsBuy = trade.OrderDirection == OrderDirections.Buy,
				Price = trade.Price,
				Volume = trade.Volume
			};
		}
		else
		{
			// Signed: buys add, sells subtract.
			decimal newOpenVolume = this._openVolume + trade.Volume * (decimal)((trade.OrderDirection == OrderDirections.Buy) ? 1 : -1);
			// Example: open 5, sell 8 gives -3; the sign flips, so the mode switches and a sell of
			// 3 at the trade price is queued. A sell of 5 gives 0 and queues nothing.
			if (newOpenVolume == 0m || Math.Sign(newOpenVolume) != Math.Sign(this._openVolume))
			{
				this._openVolume = 0m;
				this._isOnlyOpen = true;
				if (Math.Abs(newOpenVolume) > 0m)
				{
					pnLTradeItem = new PnLTradesQueue.PnLTradeItem
					{
						IsBuy = trade.OrderDirection == OrderDirections.Buy,
						Price = trade.Price,
						Volume = Math.Abs(newOpenVolume)
					};
				}
			}
			else
			{
				this._openVolume = newOpenVolume;
			}
		}
		// Null means the trade only shrank the starting position, which yields no PnL.
		if (pnLTradeItem == null)
		{
			return 0m;
		}
		return this.StorePnlAndCalculate(pnLTradeItem);
	}

	public void Clear()
	{
		// Only the queue is emptied; the open volume and mode are kept.
		this._pnLItems.Clear();
	}

	private decimal StorePnlAndCalculate(PnLTradesQueue.PnLTradeItem pnlTrade)
	{
		decimal result = 0m;
		if (this._pnLItems.Count > 0)
		{
			PnLTradesQueue.PnLTradeItem pnLTradeItem = this._pnLItems.Peek();
			// All queued items share one direction: an opposite trade is matched first, and its
			// remainder is queued only once the queue is empty.
			if (pnLTradeItem.IsBuy != pnlTrade.IsBuy)
			{
				while (pnlTrade.Volume > 0m)
				{
					decimal matched = Math.Min(pnLTradeItem.Volume, pnlTrade.Volume);
					// Example: queued buy 2 at 100, then sell 3 at 105: matched 2, (100 - 105) * 2
					// * -1 = 10; the buy is dequeued, the queue is empty, and a sell of 1 is
					// queued.
					result += (pnLTradeItem.Price - pnlTrade.Price) * matched * (decimal)(pnLTradeItem.IsBuy ? -1 : 1);
					pnlTrade.Volume -= matched;
					// Queued items have their volume reduced in place.
					pnLTradeItem.Volume -= matched;
					if (pnLTradeItem.Volume == 0m)
					{
						this._pnLItems.Dequeue();
						if (this._pnLItems.Count == 0)
						{
							break;
						}
						pnLTradeItem = this._pnLItems.Peek();
					}
				}
			}
		}
		if (pnlTrade.Volume > 0m)
		{
			this._pnLItems.Enqueue(pnlTrade);
		}
		return result;
	}

	private sealed class PnLTradeItem
	{
		private bool _isBuy;
		private decimal _price;
		private decimal _volume;

		public bool IsBuy
		{
			get
			{
				return this._isBuy;
			}
			set
			{
				this._isBuy = value;
			}
		}

		public decimal Price
		{
			get
			{
				return this._price;
			}
			set
			{
				this._price = value;
			}
		}

		public decimal Volume
		{
			get
			{
				return this._volume;
			}
			set
			{
				this._volume = value;
			}
		}
	}
}
}
