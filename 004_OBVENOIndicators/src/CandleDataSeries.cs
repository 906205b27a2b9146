/*
 * Stores one Candle per bar in a growable list and carries the display settings a candle layer is
 * drawn with. Reads and writes go through SafeGetAt and SafeSetAt, so any index is accepted, and a
 * read past the end pads the list with zero-price candles. Each setting setter raises
 * PropertyChanged on every assignment, even when the value is unchanged.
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
	[Editor(typeof(CandleDataSeriesEditor), typeof(CandleDataSeriesEditor))]
	public sealed class CandleDataSeries : BaseDataSeries<Candle>
	{
		/// <summary>
		/// PropertyOrder places the settings in the grid as Visible (10), ScaleIt (20), up color
		/// (40), down color (50), border (60) and mode (70).
		/// </summary>
		[LocalizedCategory(typeof(Resources), "Common")]
		[LocalizedDisplayName(typeof(Resources), "UpCandleColor")]
		[DataMember, PropertyOrder(40)]
		public Color UpCandleColor
		{
			get { return _upCandleColor; }
			set
			{
				_upCandleColor = value;
				RaisePropertyChanged("UpCandleColor");
			}
		}

		[LocalizedCategory(typeof(Resources), "Common")]
		[LocalizedDisplayName(typeof(Resources), "DownCandleColor")]
		[DataMember, PropertyOrder(50)]
		public Color DownCandleColor
		{
			get { return _downCandleColor; }
			set
			{
				_downCandleColor = value;
				RaisePropertyChanged("DownCandleColor");
			}
		}

		[LocalizedCategory(typeof(Resources), "Common")]
		[LocalizedDisplayName(typeof(Resources), "BorderColor")]
		[DataMember, PropertyOrder(60)]
		public Color BorderColor
		{
			get { return _borderColor; }
			set
			{
				_borderColor = value;
				RaisePropertyChanged("BorderColor");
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
		[LocalizedDisplayName(typeof(Resources), "Mode")]
		[DataMember, PropertyOrder(70)]
		public CandleVisualMode Mode
		{
			get { return _mode; }
			set
			{
				_mode = value;
				RaisePropertyChanged("Mode");
			}
		}

		/// <summary>
		/// Defaults are visible and scaled, with a gray border, green up candles and red down
		/// candles; _mode starts at the enum's default value.
		/// </summary>
		private readonly List<Candle> _values = new List<Candle>();
		private bool _visible = true;
		private bool _scaleIt = true;
		private Color _borderColor = Colors.Gray;
		private Color _upCandleColor = Colors.Green;
		private Color _downCandleColor = Colors.Red;
		private CandleVisualMode _mode;

		public CandleDataSeries(string name) : base(name, DataSeriesType.Candle) { }

		[IgnoreDataMember]
		public override int Count { get { return _values.Count; } }

		public override Candle this[int index]
		{
			get { return _values.SafeGetAt(index); }
			// Writing raises no Changed event. Writing index 5 into a list of 2 appends four blank
			// candles (indices 2 to 5) and then replaces the one at 5.
			set { _values.SafeSetAt(index, value); }
		}

		public override void Clear()
		{
			_values.Clear();
		}
	}
}
