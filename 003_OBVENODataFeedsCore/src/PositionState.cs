namespace OBVENO.DataFeedsCore
{
	using LinqToDB.Mapping;

	/// <summary>
	/// A position row inside a portfolio snapshot.
	/// </summary>
	[Table(Name="PositionState")]
	public class PositionState : IEntity
	{
		[Column]
		public string SecurityId
		{
			get;
			set;
		}

		/// <summary>
		/// Only PortfolioStateId is the key, so a snapshot can hold only one row per key unless the
		/// schema says otherwise.
		/// </summary>
		[PrimaryKey]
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
