/*
 * LinqToDB mapping of one ServerPnL table row holding emulated and real profit-and-loss and
 * commission amounts.
 */
namespace OBVENO.DataFeedsCore
{
    using System;

    using LinqToDB.Mapping;

    [Table("ServerPnL")]
    public class ServerPnL
    {
        /// <summary>
        /// Date is the only key column, so each row is identified by its timestamp alone.
        /// </summary>
        [Column]
        [PrimaryKey]
        public DateTime Date { get; set; }

        [Column]
        public decimal EmulationPnL { get; set; }

        [Column]
        public decimal EmulationCommission { get; set; }

        [Column]
        public decimal RealPnL { get; set; }

        [Column]
        public decimal RealCommission { get; set; }

        public override string ToString() => $"{Date} -> {EmulationPnL}{EmulationCommission}{RealPnL}{RealCommission}";
    }
}
