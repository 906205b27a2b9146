/*
 * Stores a list of price selections per bar in a padded list, with one Visible setting. Reading an
 * unwritten bar appends and returns an empty list, so callers can add selections to the returned
 * list directly.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

using Utils.Common.Localization;

using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

using OBVENO.Indicators.Editors;
using OBVENO.Indicators.Properties;

namespace OBVENO.Indicators
{
	[DataContract]
	public sealed class PriceSelectionDataSeries : BaseDataSeries<List<PriceSelectionValue>>
	{
		[LocalizedCategory(typeof(Resources), "Common")]
		[LocalizedDisplayName(typeof(Resources), "Visible")]
		[DataMember, PropertyOrder(10)]
		public bool Visible
		{
			get { return _visible; }
			set
			{
				_visible = value;
				RaisePropertyChanged("Visible");
			}
		}

		private readonly List<List<PriceSelectionValue>> _values = new List<List<PriceSelectionValue>>();
		private bool _visible = true;

		public PriceSelectionDataSeries(string name) : base(name, DataSeriesType.PriceSelection) { }

		public override int Count
		{
			get { return _values.Count; }
		}

		public override List<PriceSelectionValue> this[int index]
		{
			get { return _values.SafeGetAt(index); }
			// Setting replaces the whole list for that bar and raises no Changed event.
			set { _values.SafeSetAt(index, value); }
		}

		public override void Clear()
		{
			_values.Clear();
		}
	}

}
