/*
 * A trade record tagged with the Trade entity type, holding its id, side, price, volume, open
 * interest, time, security and ECN.
 */
namespace OBVENO.DataFeedsCore
{
    using System;

    public class Trade : IEntity
    {
        public EntityType EntityType => EntityType.Trade;

        public Trade()
        {
            // ECN starts as an empty string, not null.
            ECN = string.Empty;
        }

        public long Id { get; set; }

        public TradeDirection OrderDirection { get; set; }

        public decimal Price { get; set; }

        public Security Security { get; set; }

        public DateTime Time { get; set; }

        public decimal Volume { get; set; }

        public decimal OpenInterest { get; set; }

        public string ECN { get; set; }

        #region Overrides of Object

        public override string ToString()
        {
            // OpenInterest and ECN are left out of this text.
            return string.Format("ID = {0}, Time = {1}, Direction = {2}, Price = {3}, Volume = {4}, Security = {5}", Id, Time, OrderDirection, Price, Volume, Security);
        }

        #endregion
    }
}
