/*
 * Decides whether moving from one time to another crosses a session, week or month boundary. Times
 * are treated as UTC unless isUtc is false.
 */
namespace OBVENO.DataFeedsCore
{
	using System;

	public interface IKnowSession
	{
		bool IsNewSession(DateTime prevTime, DateTime newTime, bool isUtc = true);
		bool IsNewWeek(DateTime prevTime, DateTime newTime, bool isUtc = true);
		bool IsNewMonth(DateTime prevTime, DateTime newTime, bool isUtc = true);
	}
}
