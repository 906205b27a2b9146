/*
 * Builds trading statistics from orders and fills. Each fill goes to the FIFO queue for its
 * account and security, and every round trip that closes is fed to all statistics groups and added
 * to an equity curve of gross and net running results. The fill and the round trip are kept in
 * observable collections. Derived classes filter or persist through the virtual Add, Process and
 * UpdateStatistics overrides. Queues survive a plain Clear, so later fills still close positions
 * opened before it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using Utils.Common.Collections.Synchronized;
using Utils.Xaml.Collections;

namespace OBVENO.DataFeedsCore.Statistics
{
	public class StatisticsManager : INotifyPropertyChanged
	{
		#region Fields

		/// <summary>
		/// One queue per (AccountID, SecurityId) pair, created by AddToStatistics on the first fill
		/// for that pair.
		/// </summary>
		private readonly SyncDictionary<Tuple<string, string>, MyTradeQueue> 
			_myTradeQueues = new SyncDictionary<Tuple<string, string>, MyTradeQueue>();

		/// <summary>
		/// Time of the last equity point, used to keep equity times strictly increasing.
		/// </summary>
		private DateTime _timeEq;
		private decimal _pricePnL;
		private decimal _pnL;
		private readonly ThreadSafeObservableCollection<Order> _orders = new ThreadSafeObservableCollection<Order>();
		private readonly ThreadSafeObservableCollection<MyTrade> _myTrades = new ThreadSafeObservableCollection<MyTrade>();
		private readonly ThreadSafeObservableCollection<HistoryMyTrade> _historyTrades = new ThreadSafeObservableCollection<HistoryMyTrade>();
        private readonly ThreadSafeObservableCollection<IStatisticsParameterGroup> _statistics = new ThreadSafeObservableCollection<IStatisticsParameterGroup>();
		private readonly ThreadSafeObservableCollection<KeyValuePair<DateTime, Tuple<decimal, decimal>>> _equity = new ThreadSafeObservableCollection<KeyValuePair<DateTime, Tuple<decimal, decimal>>>();

		private PropertyChangedEventHandler _propertyChanged;
		private readonly object _syncRoot = new object();

		#endregion

		#region Constructors

		public StatisticsManager()
		{
			// The set of groups is fixed here; Clear resets each group but never removes one.
			_statistics.Add(new IStatisticsParameterGroup[]
			{
                new StatisticsParameterGroup<TotalTradesParameter>(),
                new StatisticsParameterGroup<TotalPnLStatistic>(),
                new StatisticsParameterGroup<AveragePnLParameter>(),
                new StatisticsParameterGroup<MaxDrawdownParameter>(),
                new StatisticsParameterGroup<MaxRelativeDrawdownStatistic>(),
                new StatisticsParameterGroup<RecoveryFactorParameter>(),
                new StatisticsParameterGroup<ProfitFactorParameter>(),
                new StatisticsParameterGroup<ProfitTradesParameter>(),
                new StatisticsParameterGroup<ProfitPnLParameter>(),
                new StatisticsParameterGroup<AverageProfitParameter>(),
                new StatisticsParameterGroup<LossTradesParameter>(),
                new StatisticsParameterGroup<LossPnLStatistic>(),
                new StatisticsParameterGroup<AverageLossParameter>(),
                new StatisticsParameterGroup<TotalDaysStatistic>(),
                new StatisticsParameterGroup<ProfitDaysParameter>(),
                new StatisticsParameterGroup<LossDaysParameter>(),
                new StatisticsParameterGroup<CommissionParameter>()
            });
		}

		#endregion

		#region Properties

		[System.ComponentModel.Browsable(false)]
		public ThreadSafeObservableCollection<HistoryMyTrade> HistoryMyTrades
		{
			get { return _historyTrades; }
		}

		[System.ComponentModel.Browsable(false)]
		public ThreadSafeObservableCollection<Order> Orders
		{
			get { return _orders; }
		}

		[System.ComponentModel.Browsable(false)]
		public ThreadSafeObservableCollection<MyTrade> MyTrades
		{
			get { return _myTrades; }
		}

		[System.ComponentModel.Browsable(false)]
		public ThreadSafeObservableCollection<IStatisticsParameterGroup> Statistics
		{
			get { return _statistics; }
		}

		[System.ComponentModel.Browsable(false)]
		public ThreadSafeObservableCollection<KeyValuePair<DateTime, Tuple<decimal, decimal>>> Equity
		{
			get { return _equity; }
		}

		#endregion

		/// <summary>
		/// Without clearTradesQueue, open positions stay queued, so replayed or later fills match
		/// against them. With it, matching starts from nothing.
		/// </summary>
		public virtual void Clear(bool clearTradesQueue = false)
		{
			_historyTrades.Clear();
			_orders.Clear();
			_myTrades.Clear();
			_equity.Clear();
			if (clearTradesQueue)
				_myTradeQueues.Clear();

			_pricePnL = 0m;
			_pnL = 0m;
			_timeEq = DateTime.MinValue;

			foreach (var parameterGroup in _statistics)
				parameterGroup.Clear();
		}

		#region Public methods

		public virtual void Process(Order order)
		{
			Add(order);
		}

		public virtual void Process(MyTrade trade)
		{
			AddToStatistics(trade);
		}

		#endregion

		protected virtual void UpdateStatistics(HistoryMyTrade trade)
		{
			lock (_syncRoot)
			{
				foreach (var parameterGroup in _statistics) 
					parameterGroup.Process(trade);

                // Both sums add the round trip's money result, the second net of the commission's
                // absolute value; e.g. PnL 10 with commission -2 adds 10 and 8.
                _pricePnL += trade.PnL;
			    _pnL += trade.PnL - Math.Abs(trade.Commission.GetValueOrDefault());
                // Equity times strictly increase: a round trip closing at or before the last point
                // is placed one tick after it, so two closes at 10:00 get 10:00 and 10:00 plus one
                // tick.
                _timeEq =  trade.CloseTime <= _timeEq ? _timeEq.AddTicks(1) : trade.CloseTime ;
				var val = new Tuple<decimal, decimal>(_pricePnL, _pnL);
				_equity.Add(new KeyValuePair<DateTime, Tuple<decimal, decimal>>(_timeEq, val));
			}

			_historyTrades.Add(trade);
		}

		#region Helpers

		protected virtual void Add(Order order)
		{
			_orders.Add(order);
		}

		protected virtual void Add(MyTrade trade)
		{
			_myTrades.Add(trade);
		}

		protected void AddToStatistics(MyTrade trade)
		{
			
			// Round trips are booked before the fill itself is added. Because Add is virtual, an
			// override sees the fill after the queue has lowered its OpenVolume.
			foreach (var historyTrade in _myTradeQueues.GetOrAdd(new Tuple<string, string>(trade.AccountID, trade.SecurityId), c => new MyTradeQueue()).Process(trade))
				UpdateStatistics(historyTrade);

			Add(trade);
		}

		#endregion

		public event PropertyChangedEventHandler PropertyChanged
		{
			add
			{
				// Lock-free subscription: the combined delegate is swapped in only if the field
				// still holds the one it was built from. Otherwise the loop retries with the newer
				// value.
				PropertyChangedEventHandler handler, assumed;
				var propertyChanged = _propertyChanged;
				do
				{
					assumed = propertyChanged;

					handler = (PropertyChangedEventHandler)System.Delegate.Combine(assumed, value);
					propertyChanged = Interlocked.CompareExchange(ref _propertyChanged, handler, assumed);
				}
				while (propertyChanged != assumed);
			}
			remove
			{
				PropertyChangedEventHandler handler, assumed;
				var propertyChanged = _propertyChanged;
				do
				{
					assumed = propertyChanged;
					handler = (PropertyChangedEventHandler)System.Delegate.Remove(assumed, value);
					propertyChanged = Interlocked.CompareExchange(ref _propertyChanged, handler, assumed);
				}
				while (propertyChanged != assumed);
			}
		}

		protected virtual void OnPropertyChanged(string propertyName)
		{
			// Reads the field once, so an unsubscribe on another thread between the check and the
			// call cannot leave a null delegate.
			var propertyChanged = _propertyChanged;

			if (propertyChanged == null)
				return;

			propertyChanged(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
