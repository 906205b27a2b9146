/*
 * Stores an upper and a lower value per bar for the band series type in a padded list, with color,
 * scaling and visibility settings. A read past the end appends zeroed RangeValue entries, and
 * writes raise no Changed event.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Windows.Media;

using Utils.Common.Localization;

using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

using OBVENO.Indicators.Editors;
using OBVENO.Indicators.Properties;

namespace OBVENO.Indicators
{
	[DataContract]
	[Editor(typeof(BandDataSeriesEditor), typeof(BandDataSeriesEditor))]
	public sealed class RangeDataSeries : BaseDataSeries<RangeValue>
	{
		/// <summary>
		/// The grid order is Visible (10), ScaleIt (20) and Color (30).
		/// </summary>
		[LocalizedCategory(typeof(Resources), "Common")]
		[LocalizedDisplayName(typeof(Resources), "Color")]
		[DataMember, PropertyOrder(30)]
		public Color RangeColor
		{
			get { return _rangeColor; }
			// Raises PropertyChanged on every assignment, even when the color is unchanged.
			set
			{
				_rangeColor = value;
				RaisePropertyChanged("RangeColor");
			}
		}

		[LocalizedCategory(typeof(Resources), "Common")]
		[LocalizedDisplayName(typeof(Resources), "ScaleIt")]
		[DataMember, PropertyOrder(20)]
		public bool ScaleIt
		{
			get { return _scaleIt; }
			set
			{
				_scaleIt = value;
				RaisePropertyChanged("ScaleIt");
			}
		}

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

		private readonly List<RangeValue> _values = new List<RangeValue>();

		/// <summary>
		/// The default fill is semi-transparent at alpha 62 of 255; the series is visible and
		/// scaled by default.
		/// </summary>
		private Color _rangeColor = Color.FromArgb(62, 100, 149, 237);

		private bool _scaleIt = true;

		private bool _visible = true;

		public RangeDataSeries(string name) : base(name, DataSeriesType.Band) { }

		[IgnoreDataMember]
		public override int Count { get { return _values.Count; } }

		public override RangeValue this[int index]
		{
			get { return _values.SafeGetAt(index); }
			set { _values.SafeSetAt(index, value); }
		}

		public override void Clear()
		{
			_values.Clear();
		}
	}
}
