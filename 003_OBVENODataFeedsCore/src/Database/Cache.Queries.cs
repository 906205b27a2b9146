/*
 * Loads orders, own trades and closed history trades from a database connection, filtering by time
 * window, account and security. Each query class holds its parameters in public fields, which the
 * caller sets before calling Load with a connection. Load builds the query, sorts it and copies
 * the result into an array. CachedDbAccountDataProvider reads portfolios, positions, trading
 * options, routes, orders and trades once in its constructor. It then serves these from memory, so
 * rows written to the database later are not reflected.
 */
namespace OBVENO.DataFeedsCore.Database
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using Utils.Common.Logging;

	/// <summary>Represents database cache.</summary>
	/// <typeparam name="TConnection">Connection type.</typeparam>
	public abstract partial class Cache<TConnection> : BaseLoggerSource, ICache, IEntityFactory, ILoggerSource where TConnection : class, IDatabaseManager
	{
		/// <summary>
		/// Predicate for trades still open on one security; position must be assigned before
		/// IsOpenTrade is called.
		/// </summary>
		private sealed class OpenTradeFilter
		{
			public Position position;

			internal bool IsOpenTrade(MyTrade t)
			{
				if (t.SecurityId != position.SecurityId)
					return false;

				// A trade counts as open only while some volume remains, so a trade with zero open
				// volume is excluded even if its security matches.
				return t.OpenVolume > 0m;
			}
		}

		private sealed class OrdersQuery
		{
			public DateTime from;
			public DateTime to;
			public IEnumerable<string> accounts;
			public IEnumerable<string> securities;

			internal Order[] Load(TConnection db)
			{
				// The lower bound compares the full timestamp, but the upper bound compares only
				// the date part. With to at midnight, an order placed late that same day still
				// passes, because its Date equals to.
				IEnumerable<Order> orders = db.Orders
					.Where(t => t.Time >= from && t.Time.Date <= to)
					.OrderBy(t => t.Time);

				// A null list means no account filter, while an empty list removes every order.
				// The variable is typed IEnumerable, so this Where and the next run in memory
				// after the first query is read.
				if (accounts != null)
					orders = orders.Where(ContainsAccount);

				if (securities != null)
					orders = orders.Where(ContainsSecurity);

				return orders.ToArray();
			}

			internal bool ContainsAccount(Order t)
			{
				return accounts.Contains(t.AccountID);
			}

			internal bool ContainsSecurity(Order t)
			{
				return securities.Contains(t.SecurityId);
			}
		}

		private sealed class MyTradesQuery
		{
			public DateTime from;
			public DateTime to;
			public IEnumerable<string> accounts;
			public IEnumerable<string> securities;

			/// <summary>
			/// Same windowing and optional account and security filters as OrdersQuery, applied to
			/// own trades.
			/// </summary>
			internal MyTrade[] Load(TConnection db)
			{
				IEnumerable<MyTrade> trades = db.MyTrades
					.Where(t => t.Time >= from && t.Time.Date <= to)
					.OrderBy(t => t.Time);

				if (accounts != null)
					trades = trades.Where(ContainsAccount);

				if (securities != null)
					trades = trades.Where(ContainsSecurity);

				return trades.ToArray();
			}

			internal bool ContainsAccount(MyTrade t)
			{
				return accounts.Contains(t.AccountID);
			}

			internal bool ContainsSecurity(MyTrade t)
			{
				return securities.Contains(t.SecurityId);
			}
		}

		private sealed class NewMyTradesQuery
		{
			public string accountId;
			public long tradeId;

			internal MyTrade[] Load(TConnection db)
			{
				// Id is parsed as a long for every trade of the account, so a non-numeric Id
				// throws FormatException. Results are ordered by time, not by Id.
				return db.MyTrades
					.Where(t => t.AccountID == accountId && long.Parse(t.Id) > tradeId)
					.OrderBy(t => t.Time)
					.ToArray();
			}
		}

		private sealed class HistoryMyTradesQuery
		{
			public DateTime from;
			public DateTime to;
			public IEnumerable<string> accounts;
			public IEnumerable<string> securities;

			internal HistoryMyTrade[] Load(TConnection db)
			{
				// A trade must both open on or after from and close on a date no later than to. A
				// trade opened before from is left out even if it closed inside the window.
				IEnumerable<HistoryMyTrade> trades = db.HistoryMyTrades
					.Where(t => t.OpenTime >= from && t.CloseTime.Date <= to)
					.OrderBy(t => t.CloseTime);

				if (accounts != null)
					trades = trades.Where(ContainsAccount);

				if (securities != null)
					trades = trades.Where(ContainsSecurity);

				return trades.ToArray();
			}

			internal bool ContainsAccount(HistoryMyTrade t)
			{
				return accounts.Contains(t.AccountID);
			}

			internal bool ContainsSecurity(HistoryMyTrade t)
			{
				return securities.Contains(t.SecurityId);
			}
		}

		private sealed class OrderByExtIdQuery
		{
			public long extId;

			internal Order Load(TConnection db)
			{
				// Matches either external id field and returns the first hit, or the default value
				// when none matches.
				return db.Orders.FirstOrDefault(o => o.ExtId == extId || o.UserExtId == extId);
			}
		}

		private sealed class MyTradeByIdQuery
		{
			public string tradeId;

			internal MyTrade Load(TConnection db)
			{
				return db.MyTrades.FirstOrDefault(o => o.Id == tradeId);
			}
		}

		private sealed partial class CachedDbAccountDataProvider : IAccountDataProvider
		{
			private readonly Dictionary<string, Order[]> _orders = new Dictionary<string, Order[]>();
			private readonly Dictionary<string, MyTrade[]> _myTrades = new Dictionary<string, MyTrade[]>();
			private readonly IEnumerable<Portfolio> _portfolios;

			private readonly IEnumerable<Position> _positions;

			private readonly IEnumerable<TradingOptions> _tradingOptions;

			private readonly IEnumerable<SecurityRoute> _securityRoutes;

			/// <summary>
			/// Every collection is copied into an array here, so the provider is a snapshot taken
			/// at construction.
			/// </summary>
			public CachedDbAccountDataProvider(TConnection db)
			{
				if (db == null)
				{
					throw new ArgumentNullException(w.hx(1895771371));
				}

				_portfolios = db.Portfolios.ToArray();

				_positions = db.Positions.ToArray();

				_tradingOptions = db.TradingOptions.ToArray();

				_securityRoutes = db.SecurityRoutes.ToArray();

				// The cast makes GroupBy run over the copied array in memory. Each account appears
				// once as a key, so Add never sees a duplicate.
				foreach (var g in ((IEnumerable<Order>)db.Orders).ToArray().GroupBy(o => o.AccountID))
				{
					_orders.Add(g.Key, g.ToArray());
				}

				foreach (var g in ((IEnumerable<MyTrade>)db.MyTrades).ToArray().GroupBy(o => o.AccountID))
				{
					_myTrades.Add(g.Key, g.ToArray());
				}
			}

			public IEnumerable<Portfolio> Portfolios
			{
				get { return _portfolios; }
			}

			public IEnumerable<Position> Positions
			{
				get { return _positions; }
			}

			public IEnumerable<TradingOptions> TradingOptions
			{
				get { return _tradingOptions; }
			}

			public IEnumerable<SecurityRoute> SecurityRoutes
			{
				get { return _securityRoutes; }
			}
		}
	}
}
