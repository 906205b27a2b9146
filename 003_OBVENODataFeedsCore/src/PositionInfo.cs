/*
 * Keeps one Position's average price, realized PnL and unrealized PnL current as trades and volume
 * updates arrive. Trades go through a MyTradesQueue seeded with the initial volume; until that
 * volume is known, they are buffered and later replayed by SetInitialPosition. The average price
 * is rebuilt from a newest-first list of single-unit trades, and unrealized PnL is marked against
 * the security's best bid or ask.
 */
namespace OBVENO.DataFeedsCore
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using Utils.Common.Logging;

	public class PositionInfo
	{
		private readonly bool calcAvgPrice;

		private readonly bool calcRealizedPnL;

		private readonly List<Tuple<bool, decimal>> tradeUnits = new List<Tuple<bool, decimal>>();

		private readonly List<MyTrade> pendingTrades = new List<MyTrade>();

		private MyTradesQueue tradesQueue;

		private Position position;

		private decimal? initialPosition;

		public Position Position
		{
			get
			{
				return this.position;
			}
		}

		private void SetPosition(Position value)
		{
			this.position = value;
		}

		public decimal? InitialPosition
		{
			get
			{
				return this.initialPosition;
			}
		}

		private void SetInitialPositionValue(decimal? value)
		{
			this.initialPosition = value;
		}

		public PositionInfo(Position position, decimal? initialPosition, bool calcAvgPrice = true, bool calcRealizedPnL = true)
		{
			if (position == null)
			{
				throw new ArgumentNullException(StringLookup.gl(1746681532));
			}
			this.SetPosition(position);
			this.SetInitialPositionValue(initialPosition);
			this.calcAvgPrice = calcAvgPrice;
			this.calcRealizedPnL = calcRealizedPnL;
			// Without an initial volume no queue exists, and Process(MyTrade) buffers trades until
			// SetInitialPosition creates it.
			if (initialPosition.HasValue)
			{
				this.tradesQueue = new MyTradesQueue(initialPosition.Value);
			}
		}

		public bool Process(MyTrade newTrade)
		{
			if (newTrade.Security != this.Position.Security || newTrade.Portfolio != this.Position.Portfolio)
			{
				return false;
			}
			if (!this.InitialPosition.HasValue)
			{
				this.pendingTrades.Add(newTrade);
				return false;
			}
			decimal closedResult = this.tradesQueue.Process(newTrade);
			if (this.calcAvgPrice)
			{
				this.AddTradeUnits(newTrade);
				decimal averagePrice = this.Position.AveragePrice;
				// Uses the volume already on the position; this method never changes Volume, which
				// comes from Process(decimal).
				this.UpdateAveragePrice(this.Position.Volume);
				// When the trade closes nothing, only the average price may have moved, so the
				// result reports just that and both PnL values are left untouched.
				if (closedResult == 0m)
				{
					return averagePrice != this.Position.AveragePrice;
				}
			}
			// The TickSize check guards GetTickValue, whose decimal division by zero would throw.
			if (this.calcRealizedPnL && this.Position.Security.TickSize != 0m)
			{
				this.Position.RealizedPnL += this.GetTickValue() * closedResult;
			}
			this.UpdateUnrealizedPnL();
			return true;
		}

		public bool Process(decimal position)
		{
			if (this.Position.Volume == position)
			{
				return false;
			}
			this.Position.Volume = position;
			if (this.calcAvgPrice)
			{
				this.UpdateAveragePrice(position);
			}
			this.Process();
			return true;
		}

		private void UpdateAveragePrice(decimal volume)
		{
			decimal averagePrice = this.CalculateAveragePrice();
			// A zero result means the recent units never added up to the volume, so the old price
			// is kept unless the position is flat.
			if (averagePrice != 0m || volume == 0m)
			{
				this.Position.AveragePrice = averagePrice;
			}
		}

		public bool Process()
		{
			decimal unrealizedPnL = this.Position.UnrealizedPnL;
			this.UpdateUnrealizedPnL();
			return this.Position.UnrealizedPnL != unrealizedPnL;
		}

		public void SetInitialPosition(decimal initialPosition)
		{
			this.SetInitialPositionValue(initialPosition);
			// The queue is rebuilt from scratch, and then buffered trades replay in arrival order;
			// each one now passes the initial-volume check instead of being buffered again.
			this.tradesQueue = new MyTradesQueue(initialPosition);
			foreach (MyTrade current in this.pendingTrades)
			{
				this.Process(current);
			}
			this.pendingTrades.Clear();
		}

		private void UpdateUnrealizedPnL()
		{
			// Without both quotes, the previous unrealized PnL is left as it is.
			if (this.Position.Security.BestBidPrice == 0m || this.Position.Security.BestAskPrice == 0m)
			{
				return;
			}
			SecType type = this.Position.Security.Type;
			bool scaleByLot = type != SecType.Bitcoin && type != SecType.CryptoFutures;
			decimal quantity = this.Position.Volume * (scaleByLot ? this.Position.Security.LotSize : 1m);
			decimal absQuantity = Math.Abs(quantity);
			// Example: volume 2, lot size 10, average 100 and bid 101 give quantity 20 and (101 -
			// 100) * 20 = 20 before tick scaling; a short or flat position is marked at the ask
			// instead.
			decimal exitPrice = (quantity <= 0m) ? this.Position.Security.BestAskPrice : this.Position.Security.BestBidPrice;
			decimal unrealizedPnL = (quantity <= 0m) ? ((this.Position.AveragePrice - exitPrice) * absQuantity) : ((exitPrice - this.Position.AveragePrice) * absQuantity);
			LoggerHelper.LogDebug(this, StringLookup.gl(1746681527), new object[]
			{
				this.Position.Security.BestBidPrice,
				this.Position.Security.BestAskPrice,
				exitPrice,
				quantity,
				unrealizedPnL,
				(this.Position.Security.TickSize == 0m) ? 0m : (this.Position.Security.TickCost / this.Position.Security.TickSize),
				this.Position.Security.PriceMultiplier
			});
			// Bitcoin and CryptoFutures are neither lot-scaled nor multiplied by the tick value.
			if (scaleByLot && this.Position.Security.TickSize != 0m)
			{
				unrealizedPnL *= this.GetTickValue();
			}
			this.Position.UnrealizedPnL = unrealizedPnL;
		}

		private void AddTradeUnits(MyTrade trade)
		{
			// The (int) cast drops fractional volume, so 2.5 adds two units and anything below 1
			// adds none; inserting at the front keeps the list newest first.
			foreach (Tuple<bool, decimal> current in Enumerable.Repeat<Tuple<bool, decimal>>(new Tuple<bool, decimal>(trade.OrderDirection == OrderDirections.Buy, trade.Price), (int)trade.Volume))
			{
				this.tradeUnits.Insert(0, current);
			}
		}

		private decimal CalculateAveragePrice()
		{
			int netUnits = 0;
			bool searching = true;
			// Walks from the newest unit, counting buys as +1 and sells as -1, and keeps every
			// unit up to and including the one where the count first equals Volume. For example,
			// newest-first buy@12, buy@10, sell@9 with Volume 2 keeps the two buys.
			Tuple<bool, decimal>[] array = this.tradeUnits.TakeWhile((Tuple<bool, decimal> x) =>
			{
				if (!searching)
				{
					return false;
				}
				netUnits += (x.Item1 ? 1 : -1);
				searching = netUnits != this.Position.Volume;
				return true;
			}).ToArray<Tuple<bool, decimal>>();
			if (searching)
			{
				return 0m;
			}
			MyTradesQueue myTradesQueue = new MyTradesQueue(0m);
			// The kept units are reversed so they reach the fresh queue oldest first.
			foreach (Tuple<bool, decimal> current in array.Reverse<Tuple<bool, decimal>>())
			{
				myTradesQueue.Process(new MyTrade
				{
					OrderDirection = ((!current.Item1) ? OrderDirections.Sell : OrderDirections.Buy),
					Price = current.Item2,
					Volume = 1m
				});
			}
			return myTradesQueue.AveragePrice;
		}

		private decimal GetTickValue()
		{
			return this.Position.Security.TickCost / this.Position.Security.TickSize;
		}
	}
}
