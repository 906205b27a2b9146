namespace OBVENO.DataFeedsCore
{
	using LinqToDB.Mapping;

	/// <summary>
	/// A position row inside a portfolio snapshot.
	/// </summary>
	[Table(Name="PositionState")]
	public class PositionState : IEntity
	{
		[Column, PrimaryKey(2)]
		public string SecurityId
		{
			get;
			set;
		}

		/// <summary>
		/// The key is PortfolioStateId with SecurityId, so a snapshot holds one row per security.
		/// </summary>
		[PrimaryKey(1)]
		public long PortfolioStateId
		{
			get;
			set;
		}

		[Column]
		public decimal Volume
		{
			get;
			set;
		}

		[Column]
		public decimal AveragePrice
		{
			get;
			set;
		}

		public EntityType EntityType
		{
			get
			{
				return EntityType.PositionState;
			}
		}
	}
}
