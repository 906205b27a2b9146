/*
 * Names the time spans a fixed profile can cover. Each member is tied to a display name looked up
 * in Resources, so the text users see comes from resources, not from the member name.
 */
using System.ComponentModel.DataAnnotations;
using OBVENO.Indicators.Properties;

namespace OBVENO.Indicators
{
	public enum FixedProfilePeriods
	{
		[Display(ResourceType = typeof(Resources), Name = "CurrentDay")]
		CurrentDay = 0,

		/// <summary>
		/// Shown as PreviousDay; the week and month Last members likewise show under Previous
		/// names.
		/// </summary>
		[Display(ResourceType = typeof(Resources), Name = "PreviousDay")]
		LastDay = 1,

		[Display(ResourceType = typeof(Resources), Name = "CurrentWeek")]
		CurrentWeek = 2,

		[Display(ResourceType = typeof(Resources), Name = "PreviousWeek")]
		LastWeek = 3,

		[Display(ResourceType = typeof(Resources), Name = "CurrentMonth")]
		CurrentMonth = 4,

		[Display(ResourceType = typeof(Resources), Name = "PreviousMonth")]
		LastMonth = 5,

		[Display(ResourceType = typeof(Resources), Name = "Contract")]
		Contract = 6
	}
}
