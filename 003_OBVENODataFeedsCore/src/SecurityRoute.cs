namespace OBVENO.DataFeedsCore
{
	using LinqToDB.Mapping;

	/// <summary>
	/// The route orders of one security take under a set of trading options.
	/// </summary>
	[Table("SecurityRoute")]
	public class SecurityRoute
	{
		[PrimaryKey, Identity]
		public long Id { get; set; }

		[Column]
		public long TradingOptionsId { get; set; }

		[Column(CanBeNull = false)]
		public string SecurityId { get; set; }

		[Column]
		public string Route { get; set; }

		[Column]
		public bool IsDeleted { get; set; }
	}
}
