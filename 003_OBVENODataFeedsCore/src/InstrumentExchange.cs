/*
 * Database-mapped pairing of an instrument code with an exchange, also shown in a property grid
 * where Code comes before Exchange in the common category. Both visible properties raise
 * PropertyChanged only when the value actually changes.
 */
namespace OBVENO.DataFeedsCore
{
	using System.ComponentModel;

	using OBVENO.DataFeedsCore.Properties;

	using Utils.Common.Localization;

	using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

	using LinqToDB.Mapping;

	[Table("InstrumentExchange")]
	public class InstrumentExchange : INotifyPropertyChanged
	{
		private string? code;
		private Exchange? exchange;

		/// <summary>Code of the financial instrument.</summary>
		[PrimaryKey, LocalizedCategory(typeof(Resources), "Common"), LocalizedDisplayName(typeof(Resources), "Instrument"), PropertyOrder(10)]
		public string? Code
		{
			get => code;
			set
			{
				if (code == value)
				{
					return;
				}
				code = value;
				OnPropertyChanged(nameof(Code));
			}
		}

		/// <summary>
		/// Stored key behind the Exchange association, hidden from the grid and kept in step by the
		/// Exchange setter.
		/// </summary>
		[Browsable(false)]
		[Column("Exchange", CanBeNull = false)]
		public string ExchangeCode { get; set; } = null!;

		[LocalizedCategory(typeof(Resources), "Common")]
		[LocalizedDisplayName(typeof(Resources), "Exchange")]
		[PropertyOrder(20)]
		[Association(ThisKey = nameof(ExchangeCode), OtherKey = nameof(DataFeedsCore.Exchange.Code))]
		public Exchange? Exchange
		{
			get => exchange;
			set
			{
				if (exchange == value)
				{
					return;
				}
				exchange = value;
				// A null Exchange writes a null ExchangeCode as well.
				ExchangeCode = value?.Code!;
				OnPropertyChanged(nameof(Exchange));
			}
		}

		public event PropertyChangedEventHandler? PropertyChanged;

		protected virtual void OnPropertyChanged(string propertyName)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
