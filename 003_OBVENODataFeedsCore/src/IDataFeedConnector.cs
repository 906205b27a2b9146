/*
 * Is the contract for a data feed connector. Connect and Disconnect drive the IsConnecting,
 * IsConnected and IsDisconnecting flags. Order calls return nothing, and their outcomes arrive
 * through the order events. Market data is requested per security with SubscriptionType flags and
 * comes back through the depth, trade and best bid/ask events. New entities are obtained through
 * Factory.
 */
namespace OBVENO.DataFeedsCore
{
	using System;
	using System.Collections.Generic;

	using Utils.Common.Logging;

	public interface IDataFeedConnector : ILoggerSource
	{
		event Action Connected;
		event Action Disconnected;
		event Action<IEnumerable<MyTrade>> NewMyTrades;
		event Action<IEnumerable<Order>> NewOrders;
		event Action<IEnumerable<Position>> NewPositions;
		event Action<IEnumerable<Portfolio>> NewPortfolios;
		event Action<IEnumerable<Security>> NewSecurities;
		event Action<Order> OrderChanged;
		event Action<string, Order> OrdersRegisterFailed;
		event Action<string, Order> OrdersCancelFailed;
		event Action<IEnumerable<Portfolio>> PortfoliosChanged;
		event Action<IEnumerable<Position>> PositionsChanged;
		event Action<MarketDepth> BestBidAskUpdates;
		event Action<IEnumerable<MarketDepth>> MarketDepthsUpdate;
		event Action<IEnumerable<Trade>> NewTrades;
		event Action<Security> SecurityChanged;
		event Action<Exception> Error;
		/// <summary>
		/// SearchSecurities returns nothing. This event carries the filter it was given, together
		/// with either an exception or the securities found.
		/// </summary>
		event Action<SecurityFilter, Exception, IEnumerable<Security>> SearchSecuritiesResult;
		event Action<Security, Exception> RegisterSecurityResult;
		event Action<News> NewNews;

		bool IsSupportedServerOCO { get; }
		bool IsSupportedStopOrders { get; }
		bool IsSupportedTradingFunctions { get; }
		bool IsConnected { get; }
		bool IsConnecting { get; }
		bool IsDisconnecting { get; }
		bool IsSupportedRussianMarket { get; }
		bool IsSupportedAmericanFutures { get; }
		bool IsSupportedAmericanStocks { get; }
		bool MarketDataStreamEnabled { get; set; }

		/// <summary>
		/// This is the factory the connector uses to get or create its securities, portfolios,
		/// positions, orders and trades.
		/// </summary>
		IEntityFactory Factory { get; set; }
		string DataPath { get; set; }

		void Connect();

		void Disconnect();

		void CancelOrder(Order order);

		void RegisterOrder(Order order);

		void RegisterOrders(IEnumerable<Order> orders);

		void ModifyOrder(Order order, Order neworder);

		Order TryGetOrder(long extId);

		/// <summary>
		/// subscriptionTypes can combine flags. For example, Prints | Best is 3 and asks for both
		/// kinds of data in one call.
		/// </summary>
		void SubscribeToMarketData(IEnumerable<Security> securities, SubscriptionType subscriptionTypes);

		void SubscribeToMarketData(Security security, SubscriptionType subscriptionTypes);

		void UnsubscribeFromMarketData(IEnumerable<Security> securities, SubscriptionType subscriptionTypes);

		void UnsubscribeFromMarketData(Security security, SubscriptionType subscriptionTypes);

		void SearchSecurities(SecurityFilter filter);

		IEnumerable<Security> Securities { get; }
		IEnumerable<Portfolio> Portfolios { get; }
		IEnumerable<MyTrade> MyTrades { get; }
		IEnumerable<Order> Orders { get; }
		IEnumerable<Position> Positions { get; }
		bool ServerMode { get; set; }
		bool ReconnectOnFirstConnect { get; set; }
		IEnumerable<string> GetRoutes(Security security);

		IEnumerable<Portfolio> GetPortfolios(Security security);
	}
}
