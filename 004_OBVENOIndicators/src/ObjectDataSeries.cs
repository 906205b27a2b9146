/*
 * A data series of arbitrary objects, hidden by default and kept in a list. Reads and writes go
 * through SafeGetAt and SafeSetAt, and each write raises a change for its index so listeners can
 * update. ScaleIt is a serialized display setting.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;
using OBVENO.Indicators.Properties;

namespace OBVENO.Indicators
{
	[DataContract]
	public sealed class ObjectDataSeries : BaseDataSeries<object>
	{
		private bool _scaleIt;
		private readonly List<object> _values = new List<object>();

		public ObjectDataSeries(string name) : base(name, DataSeriesType.Object) => IsHidden = true;

		[DataMember]
		[Display(ResourceType = typeof(Resources), Name = "ScaleIt", GroupName = "Common", Order = 10)]
		public bool ScaleIt
		{
			get => _scaleIt;
			// Raises the change notice on every set, even when the value is the same, unlike
			// SetProperty.
			set
			{
				_scaleIt = value;
				RaisePropertyChanged(nameof(ScaleIt));
			}
		}

		[Browsable(false)]
		[IgnoreDataMember]
		public override int Count => _values.Count;

		public override object this[int index]
		{
			get => _values.SafeGetAt(index);
			set
			{
				_values.SafeSetAt(index, value);
				RaiseChanged(index);
			}
		}

		/// <summary>
		/// Empties the list without raising any change notice.
		/// </summary>
		public override void Clear() => _values.Clear();
	}
}
