/*
 * Stores one decimal value per bar for an indicator, along with display settings that raise
 * property-change notifications and are saved through data-contract serialization. Values live in
 * a private list that the indexer reads and writes, and Count reports that list's length. A second
 * list keeps bar numbers recorded by SetPointOfEndLine and checked by IsThisPointOfStartBar. Clear
 * empties both lists. Neither list is a data member, so a deserialized series starts with no
 * values and no recorded bars.
 */
namespace OBVENO.Indicators
{
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Windows.Media;
	using System.Runtime.Serialization;

	using OBVENO.Indicators.Editors;

	using Utils.Common.Localization;

	using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

	[DataContract]
	[Editor(typeof(ValueDataSeriesEditor), typeof(ValueDataSeriesEditor))]
    public sealed class ValueDataSeries : BaseDataSeries<decimal>
    {
		private List<decimal> _values = new List<decimal>();
		private List<int> _pointsToStart = new List<int>();

		/// <summary>
		/// The data-contract serializer skips constructors and field initializers, so without this
		/// hook both lists would be null after deserialization.
		/// </summary>
		[OnDeserializing]
		private void OnDeserializing(StreamingContext context)
		{
			_values = new List<decimal>();
			_pointsToStart = new List<int>();
		}

		#region Properties

		public ValueDataSeries(string name)
			: base(name, DataSeriesType.Value)
		{
			// Because _digits already starts at 4, this assignment hits the setter's early return
			// and builds no format string, so the next line sets it directly.
			Digits = 4;
			StringFormat = "{0:0.0000}";
		}
		
		[DataMember]
        [Browsable(false)]
        public int Digits
        {
            get
            {
                return _digits;
            }
			set
			{
				// Setting the current digit count again does nothing: there is no notification and
				// the format is not rebuilt.
				if (_digits == value)
				{
					return;
				}

				_digits = value;
				RaisePropertyChanged("Digits");

				// Builds the format with one optional "#" place per digit. For example, Digits = 2
				// gives "{0:0.##}" and Digits = 0 gives "{0:0.}".
				StringFormat = "{0:0.";

				for (int i = 0; i < _digits; i++)
				{
					StringFormat += "#";
				}

				StringFormat += "}";
			}
        }

		[DataMember]
        [Browsable(false)]
        public string StringFormat
        {
            get
            {
                // The getter returns a fixed format and does not read _stringFormat.
                return "{0:G}";
            }
            set
            {
                _stringFormat = value;

                RaisePropertyChanged("StringFormat");
			}
        }

		[DataMember]
		[PropertyOrder(1)]
		[LocalizedCategory(typeof(Properties.Resources), "Common")]
		[LocalizedDisplayName(typeof(Properties.Resources), "ShowZeroValue")]
		public bool ShowZeroValue
		{
			get { return _showZeroValue; }
			set
			{
				_showZeroValue = value;
				RaisePropertyChanged("ShowZeroValue");
			}
		}

		[DataMember]
		[PropertyOrder(1)]
		[LocalizedCategory(typeof(Properties.Resources), "Common")]
		[LocalizedDisplayName(typeof(Properties.Resources), "ShowCurrentValue")]
		public bool ShowCurrentValue
		{
			get { return _showCurrentValue; }
			set
			{
				_showCurrentValue = value;
				RaisePropertyChanged("ShowCurrentValue");
			}
		}

		[DataMember]
		[PropertyOrder(50)]
		[LocalizedCategory(typeof(Properties.Resources), "Common")]
		[LocalizedDisplayName(typeof(Properties.Resources), "Width")]
		public int Width
		{
			get { return _width; }
			set
			{
				// Clamps the width to at least 1, so 0 or -3 is stored as 1.
				_width = System.Math.Max(1, value);
				RaisePropertyChanged("Width");
			}
		}

		[DataMember]
		[PropertyOrder(40)]
		[LocalizedCategory(typeof(Properties.Resources), "Common")]
		[LocalizedDisplayName(typeof(Properties.Resources), "LineDashStyle")]
		public LineDashStyle LineDashStyle
		{
			get { return _lineDashStyle; }
			set
			{
				_lineDashStyle = value;
				RaisePropertyChanged("LineDashStyle");
			}
		}

		[DataMember]
		[PropertyOrder(30)]
		[LocalizedCategory(typeof(Properties.Resources), "Common")]
		[LocalizedDisplayName(typeof(Properties.Resources), "VisualType")]
		public VisualMode VisualType
		{
			get { return _visualType; }
			set
			{
				_visualType = value;
				RaisePropertyChanged("VisualType");
			}
		}

		[DataMember]
		[PropertyOrder(20)]
		[LocalizedCategory(typeof(Properties.Resources), "Common")]
		[LocalizedDisplayName(typeof(Properties.Resources), "Color")]
		public Color Color
		{
			get { return _color; }
			set
			{
				_color = value;
				RaisePropertyChanged("Color");
			}
		}

		[DataMember]
		[PropertyOrder(10)]
		[LocalizedCategory(typeof(Properties.Resources), "Common")]
		[LocalizedDisplayName(typeof(Properties.Resources), "ScaleIt")]
		public bool ScaleIt
		{
			get { return _scaleIt; }
			set
			{
				_scaleIt = value;
				RaisePropertyChanged("ScaleIt");
			}
		}

		[Browsable(false)]
        [IgnoreDataMember]
        public override int Count
        {
            get
            {
                return _values.Count;
            }
        }

		#endregion

		#region Indexer

		public override decimal this[int index]
        {
            get { return _values.SafeGetAt(index); }
			set
			{
				// The value is stored first, and RaiseChanged is then called with the same index.
				_values.SafeSetAt(index, value);
				RaiseChanged(index);
			}
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Adds each bar number only once. The Contains check scans the whole list, so the cost
        /// grows with the number of recorded bars.
        /// </summary>
        public void SetPointOfEndLine(int bar)
        {
	        if (!_pointsToStart.Contains(bar))
	        {
		        _pointsToStart.Add(bar);
	        }
        }

		/// <summary>
		/// Returns true only for bars that were added through SetPointOfEndLine since the last
		/// Clear.
		/// </summary>
		public bool IsThisPointOfStartBar(int bar)
		{
			return _pointsToStart.Contains(bar);
		}

		public override void Clear()
        {
            // Both the values and the recorded bars are dropped together, so no recorded bar
            // outlives the values it was recorded with.
            _values.Clear();
	        _pointsToStart.Clear();
        }

        #endregion

        #region Fields

        /// <summary>
        /// Starts at 4, which matches the constructor's Digits assignment.
        /// </summary>
        private int _digits = 4;
        private Color _color = Colors.Red;
        private string _stringFormat;
        private bool _showCurrentValue = true;
        private bool _showZeroValue = true;
        private int _width = 1;
        private bool _scaleIt = true;
        private LineDashStyle _lineDashStyle;
        private VisualMode _visualType;

        #endregion
    }
}
