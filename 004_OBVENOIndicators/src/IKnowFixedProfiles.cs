/*
 * Requests a fixed profile; results come back through FixedProfileReceived, paired with their
 * period.
 */
using System.Collections.Concurrent;

namespace OBVENO.Indicators
{
	public interface IKnowFixedProfiles
	{
		event System.Action<IndicatorCandle, FixedProfilePeriods> FixedProfileReceived;

		void GetFixedProfile(FixedProfileRequest request);
	}
}
