/*
 * Exposes cumulative ask and bid depth and a market depth snapshot.
 */
using System.Collections.Generic;

namespace OBVENO.Indicators
{
	public interface IMarketDepthInfoProvider
	{
		decimal CumulativeDomAsks { get; }

		decimal CumulativeDomBids { get; }

		IEnumerable<MarketDataArg> GetMarketDepthSnapshot();
	}
}
