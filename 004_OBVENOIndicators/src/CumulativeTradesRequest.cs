/*
 * Fixed parameters of a request for cumulative trades within a time window and a volume range.
 */
using System;

namespace OBVENO.Indicators
{
	public class CumulativeTradesRequest
	{
		public CumulativeTradesRequest(DateTime beginTime, DateTime endTime, int minVolume, int maxVolume)
		{
			// An end time exactly seven days after the begin time is still accepted; anything
			// later throws.
			if (endTime > beginTime.AddDays(7.0))
			{
				throw new Exception("Maximum request duration is 7 days");
			}
			BegingTime = beginTime;
			EndTime = endTime;
			MinVolume = minVolume;
			MaxVolume = maxVolume;
			// RequestId is taken from the hash code of the current local time.
			RequestId = DateTime.Now.GetHashCode();
		}

		public DateTime BegingTime { get; private set; }

		public DateTime EndTime { get; private set; }

		public decimal MinVolume { get; private set; }

		public decimal MaxVolume { get; private set; }

		public int RequestId { get; private set; }
	}
}
