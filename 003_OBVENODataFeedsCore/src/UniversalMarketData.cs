/*
 * A plain mutable record of one market data update (venue, price, volume, order count, time, kind,
 * direction), with readable text output and a copy method.
 */
using MoreLinq;
using Newtonsoft.Json;
using System;
using Utils.Common;
using Utils.Common.Logging;


namespace OBVENO.DataFeedsCore
{
    public class UniversalMarketData
    {
        public string Ecn;
        public decimal Price;
        public decimal Volume;
        public int OrdersCount;
        public DateTime Time;
        public MarketDataType Type;
        public TradeDirection Direction;

        public override string ToString()
        {
            return string.Format("{0} - {1}: {2}x{3}", Time, Type, Price, Volume);
        }

        /// <summary>
        /// A shallow member-by-member copy: reassigning any field on the copy leaves the source
        /// unchanged.
        /// </summary>
        public UniversalMarketData Copy()
        {
            return (UniversalMarketData)MemberwiseClone();
        }
    }
}
