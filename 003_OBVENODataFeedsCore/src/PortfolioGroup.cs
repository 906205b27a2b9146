/*
 * Links a parent account id to a member account id with an integer ratio, stored in the
 * "PortfolioGroup" table. Portfolio keeps these links in its Accounts list.
 */
using System.ComponentModel;
using LinqToDB.Mapping;

namespace OBVENO.DataFeedsCore
{
	[Table("PortfolioGroup")]
	public class PortfolioGroup
	{
		private string _sParentAccountId;
		private string _sAccountId;
		private int _nRatio;

		[Column]
		[Browsable(false)]
		public string ParentAccountId
		{
			get => _sParentAccountId;
			set => _sParentAccountId = value;
		}

		[Browsable(false)]
		[Column]
		public string AccountId
		{
			get => _sAccountId;
			set => _sAccountId = value;
		}

		[Browsable(false)]
		[Column]
		public int Ratio
		{
			get => _nRatio;
			set => _nRatio = value;
		}

		public PortfolioGroup Clone()
		{
			// The fields are strings and an int, so this shallow copy shares no state that can
			// change.
			return (PortfolioGroup)MemberwiseClone();
		}
	}
}
