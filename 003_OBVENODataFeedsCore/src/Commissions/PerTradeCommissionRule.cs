/*
 * Charges the flat Commission once per trade whatever its volume, so a value of 1.5 gives 1.5 for
 * both 10 and 1000 shares. Orders cost nothing.
 */
namespace OBVENO.DataFeedsCore.Commissions
{
	using System.ComponentModel;
	using System.Runtime.Serialization;

	using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

	[DataContract]
	[DisplayName("Per trade")]
	public sealed class PerTradeCommissionRule : CommissionRule
	{
		private decimal _commission;

		[DataMember]
		[Category("Common")]
		[DisplayName("Commission value")]
		[PropertyOrder(10)]
		public decimal Commission
		{
			get { return _commission; }
			set
			{
				if (_commission == value)
					return;

				_commission = value;
				OnPropertyChanged(nameof(Commission));
			}
		}

		public override decimal Process(MyTrade trade)
		{
			return Commission;
		}
	}
}
