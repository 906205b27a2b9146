/*
 * Serves portfolio data. PnL rows for the _from to _to date span come straight from the database.
 * Positions and portfolio viewers come from the in-memory _portfolioCache under the LockPortfolios
 * and LockViewers locks, and each lock is released in a finally block.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using OBVENO.DataFeedsCore.Database.Remoting;
using LinqToDB;
using Portfolio = OBVENO.DataFeedsCore.Database.Remoting.Portfolio;
using Order = OBVENO.DataFeedsCore.Database.Remoting.Order;
using MyTrade = OBVENO.DataFeedsCore.Database.Remoting.MyTrade;
using Security = OBVENO.DataFeedsCore.Database.Remoting.Security;

namespace OBVENO.DataFeedsCore.Database
{
    public partial class Cache
    {
        // portfolios

        public ServerPnL[] PnL
        {
            get
            {
                // Both bounds are cut to dates and compared inclusively. The query runs on every
                // get, so each read returns fresh rows.
                var from = _from.Date;
                var to = _to.Date;

                return WithConnection(
                    db => db.ServerPnL
                        .Where(t => t.Date >= from.Date && t.Date <= to.Date)
                        .ToArray());
            }
        }

        public Position GetPosition(Portfolio portfolio, Security security, Func<Portfolio, Security, Position> create)
        {
            LockPortfolios.EnterUpgradeableReadLock();

            try
            {
                // Positions are keyed by the (security id, portfolio id) pair. On a miss, create
                // is called while the lock is still held, and its result is returned without being
                // stored here.
                return _portfolioCache.Positions.TryGetValue((security.Id, portfolio.Id)) ?? create(portfolio, security);
            }
            finally
            {
                LockPortfolios.ExitUpgradeableReadLock();
            }
        }

        public PortfolioViewer SelectPortfolioViewer(User user)
        {
            LockViewers.EnterReadLock();

            try
            {
                // Returns the first viewer for this user, or null if there is none.
                return _portfolioCache.PortfolioViewers.FirstOrDefault(v => v.UserId == user.Id);
            }
            finally
            {
                LockViewers.ExitReadLock();
            }
        }

        public PortfolioViewer SelectPortfolioViewer(Portfolio portfolio)
        {
            LockViewers.EnterReadLock();

            try
            {
                // Matches on the portfolio's AccountID, not its Id, and returns null when no
                // viewer has that account.
                return _portfolioCache.PortfolioViewers.FirstOrDefault(v => v.AccountId == portfolio.AccountID);
            }
            finally
            {
                LockViewers.ExitReadLock();
            }
        }
    }
}
