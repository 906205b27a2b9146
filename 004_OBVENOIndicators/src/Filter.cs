/*
 * Gives settings objects an on/off switch and a typed value. Each raises a change notice through
 * SetProperty, and only when the new value differs from the stored one.
 */
using System.ComponentModel.DataAnnotations;
using OBVENO.Indicators.Properties;

namespace OBVENO.Indicators
{
	public abstract class FilterBase : NotifyPropertyChangedBase
	{
		private bool _enabled;

		[Display(ResourceType = typeof(Resources), Name = "Enabled", Order = 1)]
		public bool Enabled
		{
			get => _enabled;
			set => SetProperty(ref _enabled, value);
		}
	}

	public class Filter<TValue> : FilterBase
	{
		private TValue _value;

		[Display(ResourceType = typeof(Resources), Name = "Filter", Order = 2)]
		public TValue Value
		{
			get => _value;
			set => SetProperty(ref _value, value);
		}

		/// <summary>
		/// Returns an empty string, so the filter shows no text wherever it is turned into a
		/// string.
		/// </summary>
		public override string ToString()
			=> string.Empty;
	}
}
