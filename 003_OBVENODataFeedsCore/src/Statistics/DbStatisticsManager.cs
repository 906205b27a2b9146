using System;
using System.Linq;
using OBVENO.DataFeedsCore.Database;
using OBVENO.DataFeedsCore.Properties;
using MoreLinq;
using Utils.Common.Localization;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

namespace OBVENO.DataFeedsCore.Statistics
{
	/// <summary>
	/// Statistics manager that saves orders, fills and round trips to the cache and only counts
	/// items whose dates fall within TimeFrom..TimeTo.
	/// </summary>
	public class DbStatisticsManager : StatisticsManager
	{
		#region Fields

		private readonly Cache _cache;
		private DateTime _timeFrom;
		private DateTime _timeTo;

		#endregion

		#region Constructors

		public DbStatisticsManager(Cache cache)
		{
			if (cache == null)
				throw new ArgumentNullException("cache");

			_cache = cache;
		}

		#endregion

		#region Properties

		[PropertyOrder(10)]
		[System.ComponentModel.Browsable(false)]
        [LocalizedDisplayName(typeof(Resources), "TimeFrom")]
		public DateTime TimeFrom
		{
			get { return _timeFrom;}
			set
			{
				if (_timeFrom == value)
					return;

				_timeFrom = value;
				OnPropertyChanged(nameof(TimeFrom));
			}
		}

        [PropertyOrder(20)]
		[System.ComponentModel.Browsable(false)]
        [LocalizedDisplayName(typeof(Resources), "TimeTo")]
        public DateTime TimeTo
		{
			get { return _timeTo; }
			set
			{
				if (_timeTo == value)
					return;

				_timeTo = value;
				OnPropertyChanged(nameof(TimeTo));
			}
		}

		[System.ComponentModel.Browsable(false)]
		public Cache Cache
		{
			get { return _cache; }
		}

		#endregion

		#region Public methods

		public void Init()
		{
			// An open fill the cache holds is replayed as that instance (as in LoadStatistics).
			_cache.GetOpenedMyTrades()
				.Select(t => _cache.TryGetMyTrade(t.AccountID, t.Id, false) ?? t)
				.ForEach(AddToStatistics);
		}

		public void RemoveStatistics()
		{
			_cache.ClearOrders();
			_cache.ClearMyTrades();
			_cache.ClearHistoryTrades();
			_cache.Wait();
		}

		public void Remove(MyTrade trade)
		{
			_cache.Remove(trade);
			_cache.ClearHistoryTrades();
			// The wait makes the removal and clearing finish before the fills are reread, so the
			// replay sees the remaining fills only.
			_cache.Wait(); 
			
			// Every stored fill is replayed in time order with its full volume restored, from empty
			// statistics and queues, rebuilding the round trips as if the removed fill never
			// arrived; a fill the cache holds is replayed as that instance, one read back gets its
			// Security so the round trips are booked in money.
			Clear(true);
			foreach (var stored in _cache.GetMyTrades(DateTime.MinValue, DateTime.MaxValue, null, null).OrderBy(t => t.Time))
			{
				var myTrade = _cache.TryGetMyTrade(stored.AccountID, stored.Id, false) ?? stored;
				myTrade.Security ??= _cache.GetSecurity(myTrade.SecurityId);
				myTrade.OpenVolume = myTrade.Volume;
				AddToStatistics(myTrade);
			}

			_cache.Wait(); 
		}

		public void LoadStatistics(DateTime from, DateTime to,
			System.Collections.Generic.ICollection<string> accounts, System.Collections.Generic.ICollection<string> securities)
		{
			// Clear runs before the range is set so nothing from the previous range survives; the
			// matching queues are kept.
			Clear();

			TimeFrom = from;
			TimeTo = to;

			// Stored round trips are loaded as they are rather than rematched from fills.
			_cache.GetHistoryTrades(from, to, accounts, securities)
				.ForEach(UpdateStatistics);

			_cache.GetOrders(from, to, accounts, securities)
				.ForEach(Add);

			// A fill the cache already holds is counted as that instance, since the cache refuses
			// to save another object for it.
			_cache.GetMyTrades(from, to, accounts, securities)
				.Select(t => _cache.TryGetMyTrade(t.AccountID, t.Id, false) ?? t)
				.ForEach(Add);
		}

		#endregion

		protected override void Add(Order order)
		{
			// The comparison uses the date part only, so an item on TimeTo's day is included
			// whatever its time of day.
			if (order.Time.Date < TimeFrom || order.Time.Date > TimeTo)
				return;

			base.Add(order);
		}

		protected override void Add(MyTrade trade)
		{
			// The fill is saved even when it falls outside the range, so the cache stays complete.
			_cache.Save(trade);
			if (trade.Time.Date < TimeFrom || trade.Time.Date > TimeTo)
				return;

			base.Add(trade);
		}

		protected override void UpdateStatistics(HistoryMyTrade trade)
		{
			if (trade.EnterTrade != null)
			{
				_cache.Save(trade);
				_cache.Save(trade.EnterTrade);
			}

			// A round trip counts only if it both opened and closed inside the range.
			if (trade.OpenTime.Date < TimeFrom || trade.CloseTime.Date > TimeTo)
				return;

			base.UpdateStatistics(trade);
		}

		public override void Process(Order order)
		{
			// The last argument is true for any order not dated today (UTC); an order already in
			// the cache is neither saved nor counted twice.
			if (_cache.TryGetOrder(order.AccountID, order.ExtId, order.Time.Date != DateTime.UtcNow.Date) != null)
				return;

			_cache.Save(order);
			base.Process(order);
		}

		public override void Process(MyTrade trade)
		{
			// A fill already known is not matched again; its remaining open volume is copied from
			// the stored copy instead.
			var myTrade = _cache.TryGetMyTrade(trade.AccountID, trade.Id, trade.Time.Date != DateTime.UtcNow.Date);
			if (myTrade == null)
				base.Process(trade);
			else
				trade.OpenVolume = myTrade.OpenVolume;
		}
	}
}
