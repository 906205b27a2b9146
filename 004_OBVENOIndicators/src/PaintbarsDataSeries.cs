/*
 * Stores an optional color per bar in a padded list, with one Visible setting. Reading past the
 * end appends null entries, so a null means no color was set for that bar.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Windows.Media;

using Utils.Common.Localization;

using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

using OBVENO.Indicators.Properties;

namespace OBVENO.Indicators
{
	[DataContract]
	public sealed class PaintbarsDataSeries : BaseDataSeries<Color?>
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

		private readonly List<Color?> _values = new List<Color?>();

		private bool _visible = true;

		public PaintbarsDataSeries(string name) : base(name, DataSeriesType.PaintBars) { }

		[IgnoreDataMember]
		public override int Count { get { return _values.Count; } }

		public override Color? this[int index]
		{
			get { return _values.SafeGetAt(index); }
			// Setting raises no Changed event; a negative index writes bar 0.
			set { _values.SafeSetAt(index, value); }
		}

		public override void Clear()
		{
			_values.Clear();
		}
	}
}
