/*
 * Gives indicators the selected security and portfolio, the position, their own trades and orders,
 * and lets them open, modify and cancel orders. Changes come back through the events, and failures
 * to register or cancel an order carry the order with a message string.
 */
using System;
using System.Collections.Generic;
using OBVENO.DataFeedsCore;

namespace OBVENO.Indicators
{
	public interface ITradingManager
	{
		Security Security { get; }

		Portfolio Portfolio { get; }

		TPlusLimits? TPlusLimit { get; }

		Position Position { get; }

		IEnumerable<MyTrade> MyTrades { get; }

		IEnumerable<Order> Orders { get; }

		event Action<Security> SecuritySelected;

		event Action<Portfolio> PortfolioSelected;

		event Action<Portfolio> PortfolioChanged;

		event Action<Position> PositionChanged;

		event Action<Order> NewOrder;

		event Action<Order> OrderChanged;

		event Action<MyTrade> NewMyTrade;

		event Action<Order, string> OrderRegisterFailed;

		event Action<Order, string> OrderCancelFailed;

		void OpenOrder(Order order);

		/// <summary>
		/// Takes the existing order together with the order that should replace it.
		/// </summary>
		void ModifyOrder(Order order, Order newOrder);

		void CancelOrder(Order order);
	}
}
