/*
 * Keeps the trades of one portfolio and security in the order added and derives position volume
 * and average entry price from them. CalculateAveragePrice walks the trades from newest to oldest
 * until they add up to a target volume, marking in each trade's VolumeInWork how much of it
 * counts. The static CalculateAveragePrice then nets those amounts FIFO from oldest to newest and
 * averages the price of what is left. GetPosition does the same over every trade at full volume,
 * and the starting open volume enters only the total-volume check and the log lines.
 */
namespace OBVENO.DataFeedsCore
{
using Utils.Common;
using Utils.Common.Logging;
using System;
using System.Collections.Generic;
using System.Linq;

public sealed class PositionTradesQueue
{
	private readonly ILoggerSource _logger;

	private readonly Portfolio _portfolio;

	private readonly Security _security;

	private readonly decimal _openVolume;

	private readonly List<PositionTradesQueue.TradesItem> _tradesList = new List<PositionTradesQueue.TradesItem>();

	public decimal Volume
	{
		get
		{
			// Net of the listed trades only; the starting open volume is not included.
			return this._tradesList.Sum(item => item.Volume * (decimal)(item.IsBuy ? 1 : -1));
		}
	}

	public PositionTradesQueue(ILoggerSource logger, Position position) : this(logger, position.Portfolio, position.Security, position.OpenVolume)
	{
	}

	public PositionTradesQueue(ILoggerSource logger, Portfolio portfolio, Security security, decimal openVolume)
	{
		if (logger == null)
		{
			throw new ArgumentNullException(StringHelper.Get("382C808CE3400B5C365ABCD90B7CDB44", 0xA));
		}
		if (portfolio == null)
		{
			throw new ArgumentNullException(StringHelper.Get("382C808CE3400B5C365ABCD90B7CDB44", 0x3));
		}
		if (security == null)
		{
			throw new ArgumentNullException(StringHelper.Get("382C808CE3400B5C365ABCD90B7CDB44", 0x8));
		}
		this._logger = logger;
		this._portfolio = portfolio;
		this._security = security;
		this._openVolume = openVolume;
	}

	public void Add(MyTrade newTrade)
	{
		if (newTrade == null)
		{
			throw new ArgumentNullException(StringHelper.Get("382C808CE3400B5C365ABCD90B7CDB44", 0x41));
		}
		this.AddTrade(newTrade.OrderDirection == OrderDirections.Buy, newTrade.Price, newTrade.Volume);
	}

	public void AddTrade(bool isBuy, decimal price, decimal volume)
	{
		PositionTradesQueue.TradesItem item = new PositionTradesQueue.TradesItem();
		item.IsBuy = isBuy;
		item.Price = price;
		item.Volume = volume;
		PositionTradesQueue.TradesItem item2 = item;
		this._tradesList.Add(item2);
	}

	public void AddTrade(decimal price, decimal volume)
	{
		// The sign gives the direction: positive is a buy, zero or negative a sell, stored with
		// the absolute volume.
		this.AddTrade(volume > 0m, price, MathExtensions.Abs(volume));
	}

	public bool CalculateAveragePrice(decimal volume, bool checkTotalVolume, out decimal averagePrice)
	{
		// Null until the first trade is processed; a lifted comparison with null is false, so an
		// empty list never matches, not even a target of 0.
		decimal? processedVolume = null;
		// Every trade is summed into this, including ones skipped after the target is reached.
		decimal totalVolume = this._openVolume;
		int index = this._tradesList.Count - 1;
		int startIndex = index;
		for (; index >= 0; index--)
		{
			PositionTradesQueue.TradesItem tradesItem = this._tradesList[index];
			decimal signedVolume = tradesItem.Volume * (decimal)(tradesItem.IsBuy ? 1 : -1);
			totalVolume += signedVolume;
			// Once the target is hit, older trades count only toward totalVolume.
			if (processedVolume == volume)
			{
				continue;
			}
			decimal previousVolume = processedVolume.GetValueOrDefault();
			decimal nextVolume = previousVolume + signedVolume;
			decimal volumeInWork = tradesItem.Volume;
			// Clamps the trade so processedVolume stops at the target instead of passing it.
			// Example: target 5, newest buy 3, then buy 4: the first counts 3, the second would
			// reach 7, so it counts 4 - 2 = 2 and processedVolume becomes 5.
			if (volume > 0m && nextVolume > volume)
			{
				volumeInWork -= nextVolume - volume;
			}
			if (volume < 0m && nextVolume < volume)
			{
				volumeInWork -= volume - nextVolume;
			}
			tradesItem.VolumeInWork = volumeInWork;
			processedVolume = previousVolume + volumeInWork * (decimal)(tradesItem.IsBuy ? 1 : -1);
			// startIndex is the oldest trade needed; every trade from here to the newest got a
			// VolumeInWork in this call.
			if (processedVolume == volume)
			{
				startIndex = index;
			}
		}
		// With checkTotalVolume, the open volume plus all trades must also equal the target.
		if ((!checkTotalVolume || totalVolume == volume) && processedVolume == volume)
		{
			// Continuing the example, averagePrice = (older price * 2 + newer price * 3) / 5.
			averagePrice = PositionTradesQueue.CalculateAveragePrice(this._tradesList, startIndex);
			LoggerHelper.LogInfo(this._logger, StringHelper.Get("382C808CE3400B5C365ABCD90B7CDB44", 0xFFFFFBED), _security.SecurityId, _portfolio.AccountID, _openVolume, processedVolume, averagePrice);
			return true;
		}
		// On failure averagePrice is 0; the log line carries the target, total and processed
		// volumes.
		LoggerHelper.LogInfo(this._logger, StringHelper.Get("382C808CE3400B5C365ABCD90B7CDB44", 0xFFFFFBFC), _security.SecurityId, _portfolio.AccountID, _openVolume, volume, totalVolume, processedVolume);
		averagePrice = default(decimal);
		return false;
	}

	public void Clear()
	{
		this._tradesList.Clear();
	}

	public (decimal Volume, decimal Price) GetPosition()
	{
		decimal netVolume = 0m;
		foreach (PositionTradesQueue.TradesItem tradesItem in this._tradesList)
		{
			netVolume += tradesItem.Volume * (decimal)(tradesItem.IsBuy ? 1 : -1);
			// Reset to full volume because the static CalculateAveragePrice consumes VolumeInWork.
			tradesItem.VolumeInWork = tradesItem.Volume;
		}
		decimal averagePrice = PositionTradesQueue.CalculateAveragePrice(this._tradesList, 0);
		return (netVolume, averagePrice);
	}

	/// <summary>
	/// Nets VolumeInWork FIFO from startIndex: each trade first consumes the oldest opposite trades
	/// still queued, and any remainder is queued, so the queue holds one direction. Returns the
	/// VolumeInWork-weighted price of what remains. Example: buy 7 then sell 2 leaves buy 5, so the
	/// result is the buy price. VolumeInWork values are changed in place.
	/// </summary>
	private static decimal CalculateAveragePrice(IReadOnlyList<PositionTradesQueue.TradesItem> tradesList, int startIndex)
	{
		Queue<PositionTradesQueue.TradesItem> queue = new Queue<PositionTradesQueue.TradesItem>();
		for (int i = startIndex; i <= tradesList.Count - 1; i++)
		{
			PositionTradesQueue.TradesItem tradesItem = tradesList[i];
			if (queue.Count > 0)
			{
				PositionTradesQueue.TradesItem oldest = queue.Peek();
				if (oldest.IsBuy != tradesItem.IsBuy)
				{
					while (tradesItem.VolumeInWork > 0m)
					{
						decimal matched = Math.Min(oldest.VolumeInWork, tradesItem.VolumeInWork);
						tradesItem.VolumeInWork -= matched;
						oldest.VolumeInWork -= matched;
						if (oldest.VolumeInWork == 0m)
						{
							queue.Dequeue();
							if (queue.Count == 0)
							{
								break;
							}
							oldest = queue.Peek();
						}
					}
				}
			}
			if (tradesItem.VolumeInWork > 0m)
			{
				queue.Enqueue(tradesItem);
			}
		}
		decimal priceVolumeSum = 0m, totalVolume = 0m;
		foreach (PositionTradesQueue.TradesItem current in queue)
		{
			priceVolumeSum += current.Price * current.VolumeInWork;
			totalVolume += current.VolumeInWork;
		}
		// Zero when all trades net out or the range is empty, which also avoids dividing by zero.
		if (totalVolume == 0m)
		{
			return 0m;
		}
		return priceVolumeSum / totalVolume;
	}

	private sealed class TradesItem
	{
		private bool _isBuy;

		private decimal _price;

		private decimal _volume;

		/// <summary>
		/// How much of the trade counts in the current calculation; set by the callers and reduced
		/// by the netting.
		/// </summary>
		private decimal _volumeInWork;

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

		public decimal VolumeInWork
		{
			get
			{
				return this._volumeInWork;
			}
			set
			{
				this._volumeInWork = value;
			}
		}

		public override string ToString()
		{
			// Direction text, then price, volume and VolumeInWork.
			string text = this.IsBuy ? StringHelper.Get("5B98E14CD02B7A030738A9A33F909D79", 0x0) : StringHelper.Get("5B98E14CD02B7A030738A9A33F909D79", 0x9);
			return string.Format(StringHelper.Get("5B98E14CD02B7A030738A9A33F909D79", 0xFFFFFFE5), text, this.Price, this.Volume, this.VolumeInWork);
		}
	}
}
}
