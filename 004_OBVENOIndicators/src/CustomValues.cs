/*
 * Defines a per-bar value with a price, a text and a color, and a series that stores one such
 * value per bar. Unlike the other list-backed series in this code, its indexer setter raises
 * Changed with the written index, so listeners are told of each write.
 */
using System.ComponentModel;
using System.Collections.Generic;
using System.Runtime.Serialization;

using Utils.Common.Localization;

using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;
using System.Windows.Media;
using OBVENO.Indicators.Properties;


namespace OBVENO.Indicators
{
	public class CustomValue
	{
		public Color ValueColor
		{
			get
			{
				return NativeColor;
			}
			set
			{
				NativeColor = value;
			}
		}

		public decimal Price { get; set; }

		public string StringValue { get; set; }

		/// <summary>
		/// The default color has alpha 142 of 255, so values are semi-transparent unless a color is
		/// set.
		/// </summary>
		private Color NativeColor = System.Windows.Media.Color.FromArgb (142, 87, 82, 190);
	}

	[DataContract]
	public sealed class CustomValueDataSeries : BaseDataSeries<CustomValue>
	{
		[LocalizedCategory(typeof(Resources), "Common")]
		[LocalizedDisplayName(typeof(Resources), "ScaleIt")]
		[DataMember, PropertyOrder(10)]
		public bool ScaleIt
		{
			get { return _scaleIt; }
			set
			{
				_scaleIt = value;
				RaisePropertyChanged("ScaleIt");
			}
		}

		/// <summary>
		/// Unlike the candle and range series, this one is not scaled by default.
		/// </summary>
		private bool _scaleIt = false;

		private readonly List<CustomValue> _values = new List<CustomValue>();

		[Browsable(false)]
		[IgnoreDataMember]
		public override int Count
		{
			get { return _values.Count; }
		}

		public override CustomValue this[int index]
		{
			get { return _values.SafeGetAt(index); }
			set
			{
				_values.SafeSetAt(index, value);
				RaiseChanged(index);
			}
		}

		public CustomValueDataSeries(string name) : base(name, DataSeriesType.CustomValue)
		{

		}

		public override void Clear()
		{
			_values.Clear();
		}
	}
}
