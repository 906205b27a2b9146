/*
 * Forwards market depth queries to an online data provider; both totals and the snapshot are read
 * from it on each call, so nothing is cached here.
 */
using System;
using System.Collections.Generic;

namespace OBVENO.Indicators
{
	public class MarketDepthInfoProvider : IMarketDepthInfoProvider
	{
		private readonly IOnlineDataProvider _onlineDataProvider;

		public MarketDepthInfoProvider(IOnlineDataProvider onlineDataProvider)
		{
			// A null provider is rejected here with an exception, so the forwarding members never
			// dereference null.
			if (onlineDataProvider == null)
			{
				throw new NullReferenceException("onlineDataProvider");
			}

			_onlineDataProvider = onlineDataProvider;
		}

		public decimal CumulativeDomAsks => _onlineDataProvider.CumulativeDomAsks;

		public decimal CumulativeDomBids => _onlineDataProvider.CumulativeDomBids;

		public IEnumerable<MarketDataArg> GetMarketDepthSnapshot() => _onlineDataProvider.GetMarketDepthSnapshot();
	}
}
