/*
 * Tracks an open position as a FIFO queue of priced lots, returning realized profit for each fill
 * and unrealized profit for a quote. A starting position passed to the constructor has no price
 * and is kept outside the queue. Fills first shrink that starting position, and a priced lot opens
 * only once it reaches zero or flips sign. After that, opposite fills close the oldest lots first.
 */
namespace OBVENO.DataFeedsCore;

using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Очередь обработки сделок
/// </summary>
public class MyTradesQueue
{
	private readonly Queue<PositionLot> _queue = new();
	private bool _firstTrade;
	private decimal _initialPosition;

	public MyTradesQueue(decimal initialPosition = decimal.Zero)
	{
		_initialPosition = initialPosition;
		// A nonzero starting position has no price, so fills are netted against it before any lot
		// is queued.
		_firstTrade = initialPosition == decimal.Zero;
	}

	/// <summary>
	/// Signed net position: buy lots count as positive and sell lots as negative.
	/// </summary>
	public decimal Volume => _queue.Sum(i => i.GetVolume() * (i.IsBuy() ? 1 : -1));
	
	/// <summary>
	/// All queued lots are on one side, because an opposite fill uses them up before its remainder
	/// is enqueued, so this is the volume-weighted entry price.
	/// </summary>
	public decimal AveragePrice
	{
		get
		{
			decimal sum = 0;
			decimal total = 0;
			
			foreach (var tradeItem in _queue)
			{
				sum += tradeItem.GetPrice() * tradeItem.GetVolume();
				total += tradeItem.GetVolume();
			}
			
			if (total == decimal.Zero)
				return decimal.Zero;
			
			return sum / total;
		}
	}

	public decimal Process(MyTrade newTrade)
	{
		PositionLot item = null;

		if (!_firstTrade)
		{
			var newInitialPosition = _initialPosition + newTrade.Volume * (newTrade.OrderDirection == OrderDirections.Buy ? 1 : -1);

			// With a starting position of 5 long and a sell of 8, the new value is -3 and flips
			// sign, so a sell lot of 3 opens at the fill price; nothing is reported for the 5
			// closed.
			if (newInitialPosition == decimal.Zero || Math.Sign(newInitialPosition) != Math.Sign(_initialPosition))
			{
				_initialPosition = decimal.Zero;
				_firstTrade = true;
				if (Math.Abs(newInitialPosition) > decimal.Zero)
				{
					item = new PositionLot();
					item.SetIsBuy(newTrade.OrderDirection == OrderDirections.Buy);
					item.SetPrice(newTrade.Price);
					item.SetVolume(Math.Abs(newInitialPosition));
				}
			}
			else
				_initialPosition = newInitialPosition;
		}
		else
		{
			item = new PositionLot();
			item.SetIsBuy(newTrade.OrderDirection == OrderDirections.Buy);
			item.SetPrice(newTrade.Price);
			item.SetVolume(newTrade.Volume);
		}

		if (item == null)
			return decimal.Zero;

		decimal commonRealized;
		decimal commonRealizedResult = decimal.Zero;

		if (_queue.Count > 0)
		{
			var sideItem = _queue.Peek();

			if (sideItem.IsBuy() != item.IsBuy())
			{
				while (item.GetVolume() > decimal.Zero)
				{
					commonRealized = Math.Min(sideItem.GetVolume(), item.GetVolume());

					// A buy lot at 100 closed by a sell at 110 gives (100 - 110) * qty * -1, which
					// is 10 per unit.
					commonRealizedResult +=
						(sideItem.GetPrice() - item.GetPrice()) *
						commonRealized *
						(sideItem.IsBuy() ? -1 : 1);

					item.SetVolume(item.GetVolume() - commonRealized);

					sideItem.SetVolume(sideItem.GetVolume() - commonRealized);

					if (sideItem.GetVolume() == decimal.Zero)
					{
						_queue.Dequeue();

						// Once every lot is used up, the rest of the fill is enqueued below as a
						// new lot on its own side.
						if (_queue.Count == 0)
							break;

						sideItem = _queue.Peek();
					}
				}
			}
		}

		if (item.GetVolume() > decimal.Zero)
			_queue.Enqueue(item);
    		
		return commonRealizedResult;
	}

	public decimal Process(decimal price)
	{
		// A zero price counts as no quote.
		if (price == decimal.Zero)
			return decimal.Zero;
		
		var position = Volume;
			
		if (position == decimal.Zero)
			return decimal.Zero;
			
		var volume = Math.Abs(position);
		var averagePrice = AveragePrice;
			
		return position > decimal.Zero ? (price - averagePrice) * volume : (averagePrice - price) * volume;
	}
	
	private sealed class PositionLot
	{
		private bool _buySign;
		private decimal _price;
		private decimal _volume;
		
		public bool IsBuy() => _buySign;
		public void SetIsBuy(bool value) => _buySign = value;
		public decimal GetPrice() => _price;
		public void SetPrice(decimal value) => _price = value;
		public decimal GetVolume() => _volume;
		public void SetVolume(decimal value) => _volume = value;
	}
}
