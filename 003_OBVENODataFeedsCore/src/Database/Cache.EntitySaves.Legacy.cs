/*
 * Persists and reads trading-state entities: settings, orders, trades, positions, news,
 * connectors, viewers and portfolios with their trading options, security routes and account
 * groups. Each public method opens its own DatabaseManager and disposes it before returning, so no
 * connection outlives a call. Entities with generated ids go through InsertWithIdentityOrUpdate,
 * whose callback writes the new id back onto the object. Saving a portfolio writes its options
 * before the portfolio row, so the portfolio can carry the options id.
 */
using System;
using System.Linq;
using OBVENO.DataFeedsCore.Database;
using LinqToDB;
using Newtonsoft.Json;
using Utils.Common.Logging;
using CommissionRule = OBVENO.Strategies.Ownership.CommissionRule;

namespace OBVENO.DataFeedsCore.Database
{
    public partial class Cache
    {
        public SettingsItem GetSetting(string name)
        {
            using (var db = new DatabaseManager())
                return db.Settings.FirstOrDefault(i => i.Name == name);
        }

        public void SaveSetting(string name, string value)
        {
            using (var db = new DatabaseManager())
                InsertOrUpdate(db, new SettingsItem { Name = name, Value = value });
        }

        public void SaveOrder(Order order)
        {
            using (var db = new DatabaseManager())
                InsertOrUpdate(db, order);
        }
        
        public void SaveMyTrade(MyTrade trade)
        {
            using (var db = new DatabaseManager())
                InsertOrUpdate(db, trade);
        }

        /// <summary>
        /// The callback copies the generated identity into the trade's Id.
        /// </summary>
        private void InsertOrUpdate(DatabaseManager db, HistoryMyTrade trade)
        {
            InsertWithIdentityOrUpdate(db, trade, t => t.Id, (t, id) => t.Id = id);
        }

        public void RegisterTrade(HistoryMyTrade trade)
        {
            using (var db = new DatabaseManager())
                InsertOrUpdate(db, trade);
        }

        /// <summary>
        /// Skips null options; the callback stores the generated id both on the options and in
        /// portfolio.TradingOptionsId, linking the portfolio row saved later.
        /// </summary>
        private void InsertOrUpdate(DatabaseManager db, TradingOptions opt, Portfolio portfolio)
        {
            if (opt != null)
                InsertWithIdentityOrUpdate(db, opt, i => i.Id, (t, id) => { t.Id = id; portfolio.TradingOptionsId = id; });
        }

        /// <summary>
        /// Replaces the stored route set: every route row for opt.Id is deleted, then the routes
        /// currently held by the options are inserted. It depends on opt.Id already being set.
        /// </summary>
        private void DeleteRoutes(DatabaseManager db, TradingOptions opt)
        {
            db.SecurityRoutes.Where(r => r.TradingOptionsId == opt.Id).Delete();
            foreach (var r in opt.SecurityRoutes.GetRoutes())
                Insert(db, r);
        }

        /// <summary>
        /// Clears TradingOptionsId when there are no options, so the saved portfolio carries no
        /// options id.
        /// </summary>
        private void InsertOrUpdatePortfolio(DatabaseManager db, Portfolio portfolio, TradingOptions opt)
        {
            portfolio.CommissionRulesGroup?.SaveState();
            if (opt == null)
                portfolio.TradingOptionsId = null;
            
            InsertOrUpdate(db, portfolio);
        }
        
        /// <summary>
        /// Replaces the account group rows: rows whose ParentAccountId equals this portfolio's
        /// AccountID are deleted, then each of portfolio.Accounts is inserted, so removed accounts
        /// vanish.
        /// </summary>
        private void InsertAccounts(DatabaseManager db, Portfolio portfolio)
        {
            db.PortfolioGroups.Where(r => r.ParentAccountId == portfolio.AccountID).Delete();
            foreach (var r in portfolio.Accounts)
                Insert(db, r);
        }

        public void SavePortfolio(Portfolio portfolio)
        {
            using (var db = new DatabaseManager())
            {
                // A group holding only its main rule is flattened into plain CommissionRules and
                // dropped. After that, opt below is null and no options or routes are written.
                if (portfolio.CommissionRulesGroup?.OnlyMainCommissionRule == true)
                {
                    portfolio.CommissionRules = portfolio.CommissionRulesGroup.GetCommissionRules();
                    portfolio.CommissionRulesGroup = null;
                    Strategies.Ownership.CommissionRule.SaveLastCommissionRule(portfolio.CommissionRules);
                }

                // Options are saved before the portfolio so their generated id reaches
                // portfolio.TradingOptionsId first.
                var opt = portfolio.CommissionRulesGroup?.Options;
                
                if (opt != null)
                {
                    InsertOrUpdate(db, opt, portfolio);
                    DeleteRoutes(db, opt);
                }

                InsertOrUpdatePortfolio(db, portfolio, opt);
                InsertAccounts(db, portfolio);
            }
        }

        /// <summary>
        /// Removes the routes and the trading options row keyed by the portfolio's
        /// TradingOptionsId; routes go first because they are looked up by that options id.
        /// </summary>
        public void DeleteSavedPortfolio(Portfolio portfolio)
        {
            using (var db = new DatabaseManager())
            {
                db.SecurityRoutes.Where(r => r.TradingOptionsId == portfolio.TradingOptionsId).Delete();
                db.TradingOptions.Where(o => o.Id == portfolio.TradingOptionsId).Delete();
            }
        }

        public void SavePosition(Position position)
        {
            using (var db = new DatabaseManager())
                InsertOrUpdate(db, position);
        }

        public void DeleteMyTrade(MyTrade trade)
        {
            using (var db = new DatabaseManager())
                db.Delete(trade);
        }

        /// <summary>
        /// Looks up the stored portfolio by account id. If none exists, it returns null when no
        /// factory is given, otherwise it builds one with the factory. Either way the portfolio is
        /// wrapped by CreatePortfolioCache on the same open database.
        /// </summary>
        public PortfolioCache GetState(string accountId, Func<string, Portfolio> create)
        {
            using (var db = new DatabaseManager())
            {
                var portfolio = db.Portfolios.FirstOrDefault(p => p.AccountID == accountId);
                if (portfolio == null)
                {
                    this.LogWarn("Not found portfolio {0}. Will create new", accountId);
                    if (create == null)
                        return null;

                    portfolio = create(accountId);
                }
                
                var cache = CreatePortfolioCache(db, portfolio);

                return cache;
            }
        }

        /// <summary>
        /// Both time bounds are inclusive.
        /// </summary>
        public News[] GetNews(DateTime from, DateTime to)
        {
            using (var db = new DatabaseManager())
                return db.News.Where(n => n.Time >= from && n.Time <= to).ToArray();
        }

        /// <summary>
        /// When unhandled is true only the user's news not yet handled is returned; when false
        /// every news item of the user is returned.
        /// </summary>
        public News[] GetNews(User user, bool unhandled)
        {
            using (var db = new DatabaseManager())
                return db.News.Where(n => n.UserId == user.Id && ((unhandled && !n.IsHandled) || !unhandled)).ToArray();
        }

        private void SaveOrUpdate(DatabaseManager db, News news)
        {
            InsertWithIdentityOrUpdate(db, news, i => i.Id, (o, id) => o.Id = id);
        }

        public void RegisterNews(News news)
        {
            using (var db = new DatabaseManager())
                SaveOrUpdate(db, news);
        }

        /// <summary>
        /// The callback also registers the connector in _connectors under its new id.
        /// </summary>
        private void InsertOrUpdate(DatabaseManager db, Connector connector)
        {
            InsertWithIdentityOrUpdate(db, connector, i => i.Id, (t, id) => { t.Id = id; _connectors.Add(id, t); });
        }

        public void SaveConnector(Connector connector)
        {
            using (var db = new DatabaseManager())
                InsertOrUpdate(db, connector);
        }

        /// <summary>
        /// The callback also registers the viewer in _portfolioViewers under its new id.
        /// </summary>
        private void InsertOrUpdate(DatabaseManager db, PortfolioViewer viewer)
        {
            InsertWithIdentityOrUpdate(db, viewer, i => i.Id, (t, id) => { t.Id = id; _portfolioViewers.Add(id, t); });
        }

        public void SavePortfolioViewer(PortfolioViewer viewer)
        {
            using (var db = new DatabaseManager())
                InsertOrUpdate(db, viewer);
        }
    }
}
