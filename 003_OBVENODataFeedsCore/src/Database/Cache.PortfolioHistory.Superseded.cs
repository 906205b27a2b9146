/*
 * Part of a generic database cache in which each method wraps a query or write in a SyncDB unit
 * and calls Run, passing either the caller's waiting flag or a fixed true or false. The methods
 * load securities that have positions, insert trade history, delete an account's data, and read or
 * write portfolio changes and states. Deletion depends on the shared _isServer flag, and Fill
 * shares one Security instance across calls.
 */
using System;
using System.Linq;
using OBVENO.DataFeedsCore.Commissions;
using LinqToDB;
using Utils.Common;
using Utils.Common.Logging;

namespace OBVENO.DataFeedsCore.Database
{
    public abstract partial class Cache<TConnection> : BaseLoggerSource, ICache, IEntityFactory
        where TConnection : class, IDatabaseManager
    {
        #region Implementation of ICache

        /// <summary>
        /// This is an inner join, so securities without positions are left out, and a security held
        /// in two positions comes back twice. Run is given a fixed true here.
        /// </summary>
        public Security[] LoadLinkedSecurity()
        {
            return new SyncDB<Security[], TConnection>(
                db =>

                    db.Securities.Join(
                        db.Positions,
                        z => z.SecurityId,
                        z => z.SecurityId,
                        (security, position) => security
                    )
                    .ToArray()).Run(true);
        }

        public void InsertHistoryMyTrades(bool waiting, HistoryMyTrade[] historyMyTrades)
        {
            // Only trades whose Id is 0 are inserted, and each generated identity is written back
            // into its object. For example, with Ids 0, 7 and 0, only two rows are inserted.
            new SyncDB<HistoryMyTrade[], TConnection>(db =>
                db.InsertWithIdentity(historyMyTrades
                    .Where(z => z.Id == 0)
                    .ToArray(), z => z.Id, (t, id) => t.Id = id))
                .Run(waiting);
        }

        public void Delete(bool waiting, Portfolio portfolio)
        {
            new SyncDB<TConnection>(db =>
            {
                // The server deletes change and state rows, while other modes delete trade history
                // instead. Position states are removed before portfolio states because they are
                // found by joining on the portfolio state's AccountId, and that join would match
                // nothing once the portfolio states are gone.
                if (_isServer)
                {
                    //PortfolioChanges
                    db.PortfolioChanges
                        .Where(z => z.AccountId == portfolio.AccountID)
                        .Delete();

                    //PositionsState
                    var joinPositionStatePortfolioState = db.PositionStates
                        .Join(db.PortfolioStates,
                            pos => pos.PortfolioStateId,
                            port => port.Id,
                            (pos, c) => new { pos, c })
                        .Where(z => z.c.AccountId == portfolio.AccountID)
                        .Select(z => z.pos).Delete();

                    //PortfolioState
                    db.PortfolioStates
                        .Where(z => z.AccountId == portfolio.AccountID)
                        .Delete();
                }
                else
                {
                    //HistoryMyTrades
                    db.HistoryMyTrades
                        .Where(z => z.AccountID == portfolio.AccountID)
                        .Delete();
                }

                //MyTrade
                db.MyTrades
                    .Where(z => z.AccountID == portfolio.AccountID)
                    .Delete();

                //Orders
                db.Orders
                    .Where(z => z.AccountID == portfolio.AccountID)
                    .Delete();

                //Positions
                db.Positions
                    .Where(z => z.AccountID == portfolio.AccountID)
                    .Delete();

            }).Run(waiting);
        }

        /// <summary>
        /// Filters by the portfolio's account and by date, so only changes of that account
        /// in the range come back. Both ends are inclusive.
        /// </summary>
        public PortfolioChange[] LoadPortfolioChanges(bool waiting, Portfolio portfolio, DateTime from, DateTime to)
        {
            return new SyncDB<PortfolioChange[], TConnection>(
                    db => db.PortfolioChanges
                        .Where(z => z.AccountId == portfolio.AccountID && z.Date >= from && z.Date <= to)
                        .ToArray())
                .Run(waiting);
        }

        public void BulkCopyPortfolioChange(PortfolioChange portfolioChange)
        {
            // Changes with AccountId 0 are dropped without any error, and the insert runs with
            // Run(false).
            if (portfolioChange.AccountId == 0)
                return;

            new SyncDB<TConnection>(db => Insert(db, portfolioChange)).Run(false);
        }

        public void InsertPortfolioState(PortfolioState portfolioState)
        {
            if (portfolioState.AccountId == 0)
                return;

            new SyncDB<TConnection>(db =>
            {
                // The parent is written first so that its Id is set before it is copied into each
                // position state.
                InsertWithIdentityOrUpdate(db, portfolioState, t => t.Id, (t, id) => t.Id = id);

                foreach (var state in portfolioState.Positions)
                {
                    // This links each position to the parent row that was just inserted or
                    // updated.
                    state.PortfolioStateId = portfolioState.Id;
                    Insert(db, state);
                }
            }).Run(false);
        }

        #endregion

        #region Fields

        #region Security

        public Security[] LoadSecurities(bool waiting, string code, string exchange)
        {
            // Only SecurityId values are read from the table. Each Security is rebuilt from the
            // requested code and exchange, so no other columns are filled.
            return new SyncDB<string[], TConnection>(
                    db =>
                        db.Securities.Where(z => z.Code == code && z.Exchange == exchange)
                            .Select(z => z.SecurityId)
                            .ToArray()).Run(waiting)
                .Select(z => new Security {SecurityId = z, Code = code, Exchange = exchange }).ToArray();
        }

        /// <summary>
        /// The key argument is not used. The method recomputes Id from SecurityId on the shared
        /// security field and returns that same object every time, so earlier results change too.
        /// </summary>
        private Security Fill(string key)
        {
            security.Id = security.SecurityId.GetInt64HashCode();
            return security;
        }

        #endregion

        #region Support

        /// <summary>
        /// This single instance is shared by every Fill call.
        /// </summary>
        private readonly Security security = new Security();

        #endregion

        #endregion
    }
}
