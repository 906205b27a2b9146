/*
 * Holds a dated snapshot of one account's balance, unrealized PnL and commission state as a
 * PortfolioState row; its per-security PositionState rows are linked by their PortfolioStateId
 * matching this Id.
 */
namespace OBVENO.DataFeedsCore
{
	using System;
	using System.Collections.Generic;
	using LinqToDB.Mapping;

	[Table(Name="PortfolioState")]
	public class PortfolioState : IEntity
	{
		[PrimaryKey]
		[Identity]
		public long Id
		{
			get;
			set;
		}

		[Column]
		public string AccountId
		{
			get;
			set;
		}

		[Column]
		public DateTime Date
		{
			get;
			set;
		}

		[Column]
		public decimal Balance
		{
			get;
			set;
		}

		[Column]
		public decimal UnrealizedPnL
		{
			get;
			set;
		}

		[Column]
		public string CommissionState
		{
			get;
			set;
		}

		public EntityType EntityType
		{
			get
			{
				return EntityType.PortfolioState;
			}
		}

		[Association(ThisKey="Id", OtherKey="PortfolioStateId")]
		public List<PositionState> Positions
		{
			get;
			set;
		}

		public PortfolioState()
		{
			// Starts with an empty list so snapshot rows can be added without a null check.
			this.Positions = new List<PositionState>();
		}
	}
}
