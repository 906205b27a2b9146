/*
 * Matches one position's fills first in, first out, turning each pairing of an opposite-direction
 * fill with queued fills into a closed round trip. Process lowers the OpenVolume of both fills as
 * they are consumed, so the queue only holds fills of one direction. A fill that reverses the
 * position drains the queue and then queues its remainder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Utils.Common.Logging;

namespace OBVENO.DataFeedsCore.Statistics
{
	public sealed class MyTradeQueue
	{
		#region Fields

		private bool _fillTrades;
		private readonly Queue<MyTrade> _myTrades = new Queue<MyTrade>();

		#endregion

		#region Constructors

		public MyTradeQueue()
		{
			FillTrades = true;
		}

		#endregion

		#region Properties

		public decimal Volume
		{
			get { return _myTrades.Sum(c => c.OpenVolume * (c.OrderDirection == OrderDirections.Buy ? 1 : -1)); }
		}

		public decimal AveragePrice
		{
			get
			{
				var priceSum = 0m;
				var volume = 0m;
				
				foreach (var myTrade in _myTrades)
				{
					priceSum += myTrade.Price*myTrade.OpenVolume;
					volume += myTrade.OpenVolume;
				}

				// Weights open prices by open volume, e.g. 2 at 100 and 1 at 103 give 301/3. An
				// empty queue gives 0.
				if (volume == 0)
					return 0;

				return priceSum / volume;
			}
		}

		/// <summary>
		/// When set, as the constructor does, each round trip references its entry and exit fills.
		/// </summary>
		public bool FillTrades
		{
			get { return _fillTrades; }
			set { _fillTrades = value; }
		}

		#endregion

		#region Public methods

		public ICollection<HistoryMyTrade> Process(MyTrade trade)
		{
			var historyTrades = new List<HistoryMyTrade>();

			if (_myTrades.Count > 0)
			{
				var tradeInQueue = _myTrades.Peek();

				if (tradeInQueue.OrderDirection != trade.OrderDirection)
				{
					while (trade.OpenVolume > 0)
					{
						// A head with 2 open against a fill of 5 closes 2, leaving 3 for the next
						// head.
						var volumeToClose = Math.Min(tradeInQueue.OpenVolume, trade.OpenVolume);

						tradeInQueue.OpenVolume -= volumeToClose;
						trade.OpenVolume -= volumeToClose;

						// Volumes are signed with buys positive, and PricePnL is positive for a
						// gain: a buy at 100 closed by a sell at 105 for 2 gives (100 - 105) * 2 *
						// -1 = 10.
						var historyTrade = new HistoryMyTrade
						{
							Portfolio = trade.Portfolio,
							Security = trade.Security,
							AccountID = trade.AccountID,
							SecurityId = trade.SecurityId, 
							SecurityCode = trade.Security != null ? trade.Security.Code : null,
							OpenTime = tradeInQueue.Time,
							OpenPrice = tradeInQueue.Price,
							OpenVolume = tradeInQueue.OrderDirection == OrderDirections.Buy ? volumeToClose : -volumeToClose,
							CloseTime = trade.Time,
							ClosePrice = trade.Price,
							CloseVolume = trade.OrderDirection == OrderDirections.Buy ? volumeToClose : -volumeToClose,
							PricePnL = (tradeInQueue.Price - trade.Price)*volumeToClose * (tradeInQueue.OrderDirection == OrderDirections.Buy ? -1 : 1),
						};

						if (FillTrades)
						{
							historyTrade.EnterTrade = tradeInQueue;
							historyTrade.ExitTrade = trade;
						}

					    if (trade.Security == null)
					    {
                            LoggerHelper.LogWarn(this, "Security not detected for the statistic {0} traderId {1}", trade.SecurityId, trade.Id);
					    }

                        if (trade.Security != null && trade.Security.TickSize == 0)
					    {
					        LoggerHelper.LogWarn(this, "The instrument does not have the tick size {0} traderId {1}", trade.SecurityId, trade.Id);
                        }

					    // Without a security or a tick size, the tick and money results fall back
					    // to the point result.
					    if (trade.Security != null && trade.Security.TickSize != 0)
					    {
					        historyTrade.TicksPnL = historyTrade.PricePnL/trade.Security.TickSize;
					        historyTrade.PnL = historyTrade.PricePnL*trade.Security.TickCost/trade.Security.TickSize;
					    }
					    else
					    {
					        historyTrade.TicksPnL = historyTrade.PricePnL;
					        historyTrade.PnL = historyTrade.PricePnL;
					    }
                        var commission = (decimal?)null;

						// Each side adds its commission scaled by the closed share of its total
						// volume. The result stays null only when neither fill carries a
						// commission.
						if (tradeInQueue.Commission != null)
							commission = (tradeInQueue.Commission*volumeToClose)/tradeInQueue.Volume;

						if (trade.Commission != null)
							commission = commission.GetValueOrDefault() + (trade.Commission * volumeToClose) / trade.Volume;

						historyTrade.Commission = commission;

						historyTrades.Add(historyTrade);

						// An exhausted head is dropped. If none remain, any leftover volume is
						// queued below as the reversed position.
						if (tradeInQueue.OpenVolume == 0)
						{
							_myTrades.Dequeue();

							if (_myTrades.Count == 0)
								break;

							tradeInQueue = _myTrades.Peek();
						}
					}
				}
			}
			
			if (trade.OpenVolume > 0)
				_myTrades.Enqueue(trade);

			return historyTrades;
		}

		#endregion
	}
}
