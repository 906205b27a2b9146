using System;
using System.Linq;
using LinqToDB;
using OBVENO.DataFeedsCore;
using OBVENO.DataFeedsCore.Database;
using OBVENO.DataFeedsCore.Statistics;

namespace ConnectorExample
{
	/// <summary>
	/// Keeps the connector's portfolio, orders and fills in the database cache on MariaDB (the
	/// connection string comes from OBVENO_DB, see README), then reloads them and prints the
	/// statistics.
	/// </summary>
	public sealed class Storage
	{
		private readonly string _connectionString;
		private readonly Cache _cache;
		private readonly DbStatisticsManager _statistics;
		private readonly IDataFeedConnector _connector;

		private Storage(IDataFeedConnector connector, string connectionString)
		{
			_connector = connector;
			_connectionString = connectionString;
			_cache = new Cache(ProviderName.MariaDB10MySqlConnector, connectionString);
			_cache.Init(true);
			_statistics = new DbStatisticsManager(_cache);
			// A fresh start: the last run's orders, fills, positions and round trips go.
			if (_cache.TryGetPortfolio(PaperConnector.Account) is { } last)
				_cache.DeletePortfolioData(last);
			_statistics.RemoveStatistics();
			_statistics.LoadStatistics(DateTime.Today, DateTime.Today.AddDays(1), null, null);
			// The connector makes its entities through the cache, so they are the cached ones.
			connector.Factory = _cache;
			connector.NewPortfolios += ps => { foreach (var p in ps) _cache.Save(p, false); };
			connector.NewSecurities += ss => _cache.Save(ss);
			connector.NewOrders += os => { foreach (var o in os) _statistics.Process(o); };
			connector.OrderChanged += o => _cache.Save(o);
			connector.NewMyTrades += ts => { foreach (var t in ts) _statistics.Process(t); };
		}

		/// <summary>Null when OBVENO_DB is not set: the example then runs without a database.</summary>
		public static Storage Open(IDataFeedConnector connector)
		{
			var connectionString = Environment.GetEnvironmentVariable("OBVENO_DB");
			if (connectionString == null)
			{
				Console.WriteLine("storage      OBVENO_DB is not set (tests/db.sh): nothing is stored");
				return null;
			}
			return new Storage(connector, connectionString);
		}

		public void Reload()
		{
			foreach (var position in _connector.Positions)
				_cache.Save(position);
			_cache.Wait();

			var cache = new Cache(ProviderName.MariaDB10MySqlConnector, _connectionString);
			cache.Init(true);
			var account = _connector.Portfolios.Single().AccountID;
			var position1 = cache.GetPositions(account).Single();
			Console.WriteLine($"reloaded     {account}: orders {cache.GetOrders(account).Count}, fills {cache.GetMyTrades(account).Count}, position {position1.SecurityId} vol {position1.Volume:0.##} avg {position1.AveragePrice:0.##}");
			var statistics = new DbStatisticsManager(cache);
			statistics.LoadStatistics(DateTime.Today, DateTime.Today.AddDays(1), null, null);
			foreach (var trade in statistics.HistoryMyTrades)
				Console.WriteLine($"round trip   {trade.SecurityId} {trade.OpenVolume:0.##} @ {trade.OpenPrice:0.##} -> {trade.ClosePrice:0.##}: PnL {trade.PnL:0.##}, commission {trade.Commission:0.##}");
			foreach (var figure in statistics.Statistics)
				Console.WriteLine($"statistics   {figure.Name}: total {figure.Total:0.##}, long {figure.Long:0.##}, short {figure.Short:0.##}");
		}
	}
}
