/*
 * Charges Commission per unit of trade volume, so 200 shares at 0.01 cost 2. Orders contribute
 * nothing because the base class returns zero for them.
 */
namespace OBVENO.DataFeedsCore.Commissions
{
	using System.ComponentModel;
	using System.Runtime.Serialization;

	using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

	[DisplayName("Per contract(share)")]
	[DataContract]
	public sealed class PerContractCommissionRule : CommissionRule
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
			return trade.Volume*Commission;
		}
	}
}
