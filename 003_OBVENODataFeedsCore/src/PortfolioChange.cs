/*
 * Records one change to an account as its id, a date, a change type and a decimal value, stored in
 * the "PortfolioChange" table. The grid hides only Date, and the account id is shown read-only.
 */
using System;
using System.ComponentModel;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;
using LinqToDB.Mapping;

namespace OBVENO.DataFeedsCore
{
	[Table("PortfolioChange")]
	public class PortfolioChange : IEntity
	{
		private string _sAccountId;
		private DateTime _dtDate;
		private PortfolioChangeType _changeType;
		private decimal _decValue;

		[Browsable(false)]
		public EntityType EntityType => EntityType.PortfolioChange;

		[ReadOnly(true)]
		[DisplayName("Account")]
		[PropertyOrder(10)]
		[Category("Portfolio info")]
		[Column]
		public string AccountId
		{
			get => _sAccountId;
			set => _sAccountId = value;
		}

		[Browsable(false)]
		[Column]
		public DateTime Date
		{
			// Date is stored but hidden from the grid, and ToString leaves it out.
			get => _dtDate;
			set => _dtDate = value;
		}

		[Category("Portfolio info")]
		[PropertyOrder(20)]
		[Column]
		[DisplayName("Action")]
		public PortfolioChangeType ChangeType
		{
			get => _changeType;
			set => _changeType = value;
		}

		[DisplayName("Value")]
		[Column]
		[PropertyOrder(30)]
		[Category("Portfolio info")]
		public decimal Value
		{
			get => _decValue;
			set => _decValue = value;
		}

		public override string ToString()
		{
			// For example, this gives "A1, Deposit, 500".
			return $"{AccountId}, {ChangeType}, {Value}";
		}
	}
}
