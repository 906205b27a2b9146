/*
 * Holds the period asked for in a fixed-profile request, set only in the constructor.
 */
namespace OBVENO.Indicators
{
	public class FixedProfileRequest
	{
		private FixedProfilePeriods _period;

		public FixedProfileRequest(FixedProfilePeriods period) => SetPeriod(period);

		public FixedProfilePeriods Period => _period;

		private void SetPeriod(FixedProfilePeriods period) => _period = period;
	}
}
