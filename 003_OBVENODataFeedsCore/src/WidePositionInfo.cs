/*
 * Keeps a Position's average entry price and unrealized profit and loss up to date from its own
 * trades and the security's quotes. Process(MyTrade) stores a matching trade at the front of a
 * newest-first list and recomputes both values. Process() recomputes only the unrealized figure
 * and reports whether it changed. Setting Volume recomputes both.
 */
using System;
using System.Collections.Generic;

namespace OBVENO.DataFeedsCore
{
    public class WidePositionInfo
    {
        private decimal                                      _volume;
        private Position                                 _position;

        private readonly List<TradeEntry>  _filled = new List<TradeEntry>();

        public WidePositionInfo(Position position)
        {
            if (position == null)
                throw new ArgumentNullException("position");

            _position = position;
            // _volume changes only through the Volume setter, never through Process.
            _volume = Position.Volume;
        }

        #region Properties

        public decimal Volume
        {
            get { return _volume; }
            set
            {
                _volume = value;

                InitAveragePrice();
                InitUnrealizedPnL();
            }
        }

        public Position Position
        {
            get { return _position; }
        }

        #endregion

        public bool Process(MyTrade newTrade)
        {
            // Trades for another security or portfolio are ignored and report false.
            if (newTrade.Security != Position.Security || newTrade.Portfolio != Position.Portfolio)
                return false;

            var entry = new TradeEntry();
            entry.SetIsBuy(newTrade.OrderDirection == OrderDirections.Buy);
            entry.SetPrice(newTrade.Price);
            entry.SetVolume(newTrade.Volume);

            _filled.Insert(0, entry);

            InitAveragePrice();
            InitUnrealizedPnL();

            return true;
        }

        public bool Process()
        {
            var prevUnrealizedPnL = Position.UnrealizedPnL;
            
            InitUnrealizedPnL();

            return Position.UnrealizedPnL != prevUnrealizedPnL;
        }

        private void InitAveragePrice()
        {
            var averagePrice = 0M;
            var totalVolume = 0M;

            var currVolume = 0M;

            foreach (var filled in _filled)
            {
                // The loop stops once the newer trades alone add up to the held volume, so older
                // history is skipped.
                if (currVolume == _volume)
                    break;

                currVolume += filled.GetVolume() * (filled.IsBuy() ? 1 : -1);

                // Only trades on the position's side, buys when long and sells otherwise, enter
                // the average.
                if (filled.IsBuy() != (_volume > 0))
                    continue;

                // Example: a long volume of 10 with newest trades buy 5 at 100 and then buy 5 at
                // 110 gives (500 + 550) / 10 = 105.
                averagePrice += filled.GetPrice() * filled.GetVolume();
                totalVolume += filled.GetVolume();
            }

            // With no same-side trade, the previous AveragePrice is kept.
            if (totalVolume == 0M)
                return;

            Position.AveragePrice = totalVolume != 0 ? averagePrice / totalVolume : 0;
        }

        private void InitUnrealizedPnL()
        {
            // Without both quotes, the previous PnL is left untouched.
            if (Position.Security.BestBidPrice == 0M || Position.Security.BestAskPrice == 0M)
                return;

            // Example: tick cost 5, tick size 0.25 and volume −2 give 40 per unit of price.
            var tickPrice = Position.Security.TickCost / Position.Security.TickSize * Math.Abs(_volume);

            // Longs are valued at the bid and shorts at the ask.
            if (_volume > 0)
                Position.UnrealizedPnL = (Position.Security.BestBidPrice - Position.AveragePrice) * tickPrice;
            else if (_volume < 0)
                Position.UnrealizedPnL = (Position.AveragePrice - Position.Security.BestAskPrice) * tickPrice;
            else
                Position.UnrealizedPnL = 0;
        }

        private sealed class TradeEntry
        {
            private bool        _isBuy;
            private decimal     _price;
            private decimal     _volume;

            public bool IsBuy()
            {
                return _isBuy;
            }

            public void SetIsBuy(bool isBuy)
            {
                _isBuy = isBuy;
            }

            public decimal GetPrice()
            {
                return _price;
            }

            public void SetPrice(decimal price)
            {
                _price = price;
            }

            public decimal GetVolume()
            {
                return _volume;
            }

            public void SetVolume(decimal volume)
            {
                _volume = volume;
            }
        }
    }
}
