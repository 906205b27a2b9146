/*
 * Provides a horizontal line at a constant level. Every index reads the same Value, and the series
 * reports the largest possible count, so any bar index is in range. Its style, value and text are
 * data members and raise a property-changed notification when set. That lets them be edited in a
 * property grid and saved with an indicator's line series.
 */
using System;
using System.Runtime.Serialization;
using System.Windows.Media;
using OBVENO.Indicators.Editors;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;
using Utils.Common.Localization;
using OBVENO.Indicators.Properties;
using Color = System.Windows.Media.Color;

namespace OBVENO.Indicators
{
	/// <summary>
	/// Line dataseries with constant value
	/// </summary>
	[DataContract]
	[System.ComponentModel.Editor(typeof(LineDataSeriesEditor), typeof(LineDataSeriesEditor))]
	public sealed class LineSeries : BaseDataSeries<decimal>
	{
		/// <summary>
		/// Backing field for the constant level that the indexer returns for every index.
		/// </summary>
		private decimal _value;

		/// <summary>
		/// Use indicator scaling
		/// </summary>
		[LocalizedCategory(typeof(Resources), "Common")]
		[LocalizedDisplayName(typeof(Resources), "ScaleIt")]
		[DataMember]
		[PropertyOrder(10)]
		public bool UseScale
		{
			get { return _useScale; }
			set
			{
				_useScale = value;
				RaisePropertyChanged("UseScale");
			}
		}

		/// <summary>
		/// Line color
		/// </summary>
		[LocalizedCategory(typeof(Resources), "Common")]
		[LocalizedDisplayName(typeof(Resources), "Color")]
		[DataMember]
		[PropertyOrder(20)]
		public Color Color
		{
			get { return _color; }
			set
			{
				_color = value;
				RaisePropertyChanged("Color");
			}
		}

		/// <summary>
		/// Line dash style
		/// </summary>
		[LocalizedCategory(typeof(Resources), "Common")]
		[LocalizedDisplayName(typeof(Resources), "LineDashStyle")]
		[DataMember]
		[PropertyOrder(30)]
		public LineDashStyle LineDashStyle
		{
			get { return _lineDashStyle; }
			set
			{
				_lineDashStyle = value;
				RaisePropertyChanged("LineDashStyle");
			}
		}

		[LocalizedCategory(typeof(Resources), "Common")]
		[LocalizedDisplayName(typeof(Resources), "Width")]
		[DataMember]
		[PropertyOrder(40)]
		public int Width
		{
			get { return _width; }
			set
			{
				// The equality check runs before clamping: with a width of 1, setting 0 still
				// stores 1 and raises the notification again, and setting -5 also stores 1.
				if (_width == value)
					return;
				_width = Math.Max(value, 1);
				RaisePropertyChanged("Width");
			}
		}
        /// <summary>
		/// Line value
		/// </summary>
		[LocalizedCategory(typeof(Resources), "Common")]
		[LocalizedDisplayName(typeof(Resources), "Value")]
		[DataMember]
		[PropertyOrder(50)]
		public decimal Value
		{
			get { return _value; }
			set
			{
				_value = value;
				RaisePropertyChanged("Value");
			}
		}
		
		/// <summary>
        /// Line text
        /// </summary>
        [LocalizedCategory(typeof(Resources), "Common")]
        [LocalizedDisplayName(typeof(Resources), "Text")]
        [DataMember]
        [PropertyOrder(60)]
        public string Text
        {
            get { return _text; }
            set
            {
                _text = value;
                RaisePropertyChanged("Text");
            }
        }


		

		/// <summary>
		/// Defaults for a new line: scaled with the indicator, width 2, black, empty text, and the
		/// dash style enum's default value.
		/// </summary>
		private bool _useScale = true;
		private int _width = 2;
		private LineDashStyle _lineDashStyle;
		private Color _color = Colors.Black;
		private string _text="";


		public LineSeries(string name) : base(name, DataSeriesType.Line)
		{
		}

		/// <summary>
		/// Reported as int.MaxValue so index checks against Count never fail for a constant line.
		/// </summary>
		public override int Count => int.MaxValue;

		public override decimal this[int index]
		{
			get => Value;
			// Single points cannot be written, because the whole line has one number; set Value
			// instead.
			set => throw new NotSupportedException();
		}
	}
}
