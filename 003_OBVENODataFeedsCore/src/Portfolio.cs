/*
 * Holds one trading account's balance, margin, PnL, permission flags and links to its user and
 * trading options. LinqToDB attributes map it to the "Portfolio" table, and the ComponentModel and
 * Xceed attributes decide what a property grid shows and in which group and order. The setters of
 * observed values return early when the value is unchanged and otherwise raise PropertyChanged.
 * TotalPnL is computed, so its change event is raised by the setters of the two values it sums.
 * The TradingOptions and User setters keep their id properties in step. Clone gives the copy its
 * own Viewers and Accounts lists.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using OBVENO.DataFeedsCore.Commissions;
using Newtonsoft.Json;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;
using LinqToDB.Mapping;

namespace OBVENO.DataFeedsCore
{
	[Table("Portfolio")]
	public class Portfolio : IEntity, INotifyPropertyChanged
	{
		private decimal _decAccountBalance;
		private decimal _decBlockedMargin;
		private decimal _decClosedPnL;
		private decimal _decTotalClosedPnL;
		private decimal _decCommission;
		private decimal _decBalancePower;
		/// <summary>
		/// Leverage starts at 1, not 0, so a new portfolio has a leverage of 1 until one is set.
		/// </summary>
		private decimal _decLeverage = 1;
		private decimal _decOpenPnl;
		private bool _bIsLocked;
		private bool _bIsSuspended;
		private User _user;
		private string _sAccountId;
		private string _sDepoName;
		private Currencies _currency;
		private long? _tradingOptionsId; 
		private TradingOptions _tradingOptions;
		private CommissionRulesGroup _commissionRulesGroup;
		private string _commissionState;
		private DateTime _dtClosedPnlDate;
		private object _data;
		private bool _isAdviserPortfolio;
		private string _fcmId;
		private string _ibId;
		/// <summary>
		/// Backs ActiveOrders.
		/// </summary>
		private int _nRequestsCount;
		private int _nObvenoId;
		private bool _isRealAccount;
		private long _userId;
		private List<PortfolioViewer> _viewers;
		private List<PortfolioGroup> _accounts;
		private DateTime? _dtProcessedTradeTime;

		/// <summary>
		/// Both lists start empty rather than null, because Clone calls Select on them. Their
		/// setters are private, so only this constructor and Clone replace them.
		/// </summary>
		public Portfolio()
		{
			Viewers = new List<PortfolioViewer>();
			Accounts = new List<PortfolioGroup>();
		}

		[PropertyOrder(10)]
		[DisplayName("Account")]
		[PrimaryKey]
		[Category("1. Common")]
		public string AccountID
		{
			get => _sAccountId;
			set
			{
				// The early return keeps ObvenoId and the event untouched when the same id is set
				// again.
				if(_sAccountId == value)return;
				_sAccountId = value;
				// ObvenoId follows the account id: a null id gives 0. string.GetHashCode is not
				// stable across runtimes or processes, so the value should not be stored or
				// compared between runs.
				ObvenoId = value?.GetHashCode() ?? 0;
				OnPropertyChanged(nameof(AccountID));
			}
		}

		[Browsable(false)]
		public string DepoName
		{
			get => _sDepoName;
			set => _sDepoName = value;
		}

		/// <summary>
		/// Unlike Balance, this setter raises no change event, so bound views do not refresh when
		/// only the currency changes.
		/// </summary>
		[DisplayName("Currency")]
		[Column]
		[Category("1. Common")]
		[PropertyOrder(20)]
		public Currencies Currency
		{
			get => _currency;
			set => _currency = value;
		}

		[PropertyOrder(10)]
		[DisplayName("Balance")]
		[Column]
		[Category("2. Balance")]
		public decimal Balance
		{
			get => _decAccountBalance;
			set
			{
				// Decimal equality ignores scale, so setting 1.00 over a stored 1.0 returns here,
				// keeps 1.0 and raises no event.
				if (_decAccountBalance == value)
					return;
				_decAccountBalance = value;
				OnPropertyChanged(nameof(Balance));
			}
		}

		/// <summary>
		/// Browsable(false) hides this from the grid, so its Category and PropertyOrder take effect
		/// only if it is made visible.
		/// </summary>
		[Browsable(false)]
		[DisplayName("Blocked margin")]
		[PropertyOrder(30)]
		[Column]
		[Category("2. Balance")]
		public decimal BlockedMargin
		{
			get => _decBlockedMargin;
			set
			{
				if (_decBlockedMargin == value)
					return;
				_decBlockedMargin = value;
				OnPropertyChanged(nameof(BlockedMargin));
			}
		}

		[Column]
		[Browsable(false)]
		[PropertyOrder(20)]
		[DisplayName("Leverage")]
		[Category("2. Balance")]
		public decimal Leverage
		{
			get => _decLeverage;
			set
			{
				if (_decLeverage == value)
					return;
				_decLeverage = value;
				OnPropertyChanged(nameof(Leverage));
			}
		}

		[DisplayName("Balance power")]
		[PropertyOrder(40)]
		[Browsable(false)]
		[Column]
		[Category("2. Balance")]
		public decimal BalancePower
		{
			get => _decBalancePower;
			set
			{
				if (_decBalancePower == value)
					return;
				_decBalancePower = value;
				OnPropertyChanged(nameof(BalancePower));
			}
		}

		[Column]
		[DisplayName("Opened PnL")]
		[Browsable(false)]
		[PropertyOrder(10)]
		[Category("3. PnL")]
		public decimal OpenPnL
		{
			get => _decOpenPnl;
			set
			{
				if (_decOpenPnl == value)
					return;
				_decOpenPnl = value;
				OnPropertyChanged(nameof(OpenPnL));
				// TotalPnL has no setter, so the event for it is raised here and in
				// TotalClosedPnL.
				OnPropertyChanged(nameof(TotalPnL));
			}
		}

		/// <summary>
		/// ClosedPnL is not part of TotalPnL, so this setter notifies only itself.
		/// </summary>
		[Category("3. PnL")]
		[Column]
		[PropertyOrder(20)]
		[Browsable(false)]
		[DisplayName("Closed PnL")]
		public decimal ClosedPnL
		{
			get => _decClosedPnL;
			set
			{
				if (_decClosedPnL == value)
					return;
				_decClosedPnL = value;
				OnPropertyChanged(nameof(ClosedPnL));
			}
		}

		[Column]
		[DisplayName("Total closed PnL")]
		[PropertyOrder(30)]
		[Browsable(false)]
		[Category("3. PnL")]
		public decimal TotalClosedPnL
		{
			get => _decTotalClosedPnL;
			set
			{
				if (_decTotalClosedPnL == value)
					return;
				_decTotalClosedPnL = value;
				OnPropertyChanged(nameof(TotalClosedPnL));
				OnPropertyChanged(nameof(TotalPnL));
			}
		}

		/// <summary>
		/// For example, TotalClosedPnL 150 and OpenPnL -40 give 110. It has no [Column] attribute,
		/// so it is not stored.
		/// </summary>
		[DisplayName("Total PnL")]
		[Browsable(false)]
		[Category("3. PnL")]
		[PropertyOrder(40)]
		public decimal TotalPnL => TotalClosedPnL + OpenPnL;

		[Column]
		[Category("4. Permission")]
		[PropertyOrder(10)]
		[DisplayName("Is locked")]
		public bool IsLocked
		{
			get => _bIsLocked;
			set
			{
				if (_bIsLocked == value) return;
				_bIsLocked = value;
				OnPropertyChanged(nameof(IsLocked));
			}
		}

		[Column]
		[Category("4. Permission")]
		[PropertyOrder(11)]
		[DisplayName("Is suspended")]
		public bool IsSuspended
		{
			get => _bIsSuspended;
			set
			{
				if (_bIsSuspended == value) return;
				_bIsSuspended = value;
				OnPropertyChanged(nameof(IsSuspended));
			}
		}

		/// <summary>
		/// The stored key for TradingOptions. The TradingOptions setter overwrites it, while
		/// setting it directly leaves the object unchanged.
		/// </summary>
		[Column]
		[Browsable(false)]
		public long? TradingOptionsId
		{
			get => _tradingOptionsId;
			set => _tradingOptionsId = value;
		}

		[Browsable(false)]
		public TradingOptions TradingOptions
		{
			get => _tradingOptions;
			set
			{
				// The comparison is by reference, so a different instance with the same Id still
				// replaces the old one and raises the event.
				if (ReferenceEquals(_tradingOptions, value)) return;
				_tradingOptions = value;
				// A null value clears the id as well.
				TradingOptionsId = value?.Id;
				OnPropertyChanged(nameof(TradingOptions));
			}
		}

		[Browsable(false)]
		public CommissionRulesGroup CommissionRulesGroup
		{
			get => _commissionRulesGroup;
			set => _commissionRulesGroup = value;
		}

		[Browsable(false)]
		[Column]
		public string CommissionState
		{
			get => _commissionState;
			set => _commissionState = value;
		}

		[Browsable(false)]
		public decimal Commission
		{
			get => _decCommission;
			set
			{
				if (_decCommission == value)
					return;
				_decCommission = value;
				OnPropertyChanged(nameof(Commission));
			}
		}

		[Browsable(false)]
		[Column]
		public DateTime ClosedPnlDate
		{
			get => _dtClosedPnlDate;
			set => _dtClosedPnlDate = value;
		}

		[Browsable(false)]
		public object Data
		{
			get => _data;
			set => _data = value;
		}

		[Browsable(false)]
		public bool IsAdviserPortfolio
		{
			get => _isAdviserPortfolio;
			set => _isAdviserPortfolio = value;
		}

		[Browsable(false)]
		public string FcmId
		{
			get => _fcmId;
			set => _fcmId = value;
		}

		[Browsable(false)]
		public string IbId
		{
			get => _ibId;
			set => _ibId = value;
		}

		[Browsable(false)]
		public int ActiveOrders
		{
			get => _nRequestsCount;
			set => _nRequestsCount = value;
		}

		/// <summary>
		/// The AccountID setter normally sets this value. A direct set lasts only until AccountID
		/// changes again.
		/// </summary>
		[Browsable(false)]
		public int ObvenoId
		{
			get => _nObvenoId;
			set => _nObvenoId = value;
		}

		[Column]
		[Browsable(false)]
		public bool IsRealAccount
		{
			get => _isRealAccount;
			set => _isRealAccount = value;
		}

		/// <summary>
		/// The column cannot be null, so the User setter writes 0 when the user is null.
		/// </summary>
		[Browsable(false)]
		[Column(CanBeNull = false)]
		public long UserId
		{
			get => _userId;
			set => _userId = value;
		}

		/// <summary>
		/// The association joins UserId to User.Id. The grid shows the user but does not let it be
		/// edited.
		/// </summary>
		[DisplayName("User")]
		[PropertyOrder(1)]
		[ReadOnly(true)]
		[Category("1. Common")]
		[Association(ThisKey = nameof(UserId), OtherKey = nameof(global::OBVENO.DataFeedsCore.User.Id))]
		public User User
		{
			get => _user;
			set
			{
				// There is no equality check or change event here, and UserId is always rewritten
				// from the new user.
				_user = value;
				UserId = value?.Id ?? 0;
			}
		}

		[Browsable(false)]
		public List<PortfolioViewer> Viewers
		{
			get => _viewers;
			private set => _viewers = value;
		}

		[Browsable(false)]
		public List<PortfolioGroup> Accounts
		{
			get => _accounts;
			private set => _accounts = value;
		}

		[Column]
		[Browsable(false)]
		public DateTime? ProcessedTradeTime
		{
			get => _dtProcessedTradeTime;
			set => _dtProcessedTradeTime = value;
		}

		[Browsable(false)]
		public EntityType EntityType => EntityType.Portfolio;

		/// <summary>
		/// MemberwiseClone shares every reference field with the source, such as User,
		/// TradingOptions, CommissionRulesGroup and Data. It also copies the PropertyChanged
		/// delegate, so the clone starts with the same subscribers.
		/// </summary>
		public Portfolio Clone()
		{
			var result = (Portfolio)MemberwiseClone();
			// The new lists are built from each element's Clone, so adding to or removing from the
			// clone's lists does not change the source's lists.
			result.Viewers = Viewers.Select(c => c.Clone()).ToList();
			result.Accounts = Accounts.Select(c => c.Clone()).ToList();
			return result;
		}

		public override string ToString()
		{
			// For example, this gives "A1 1000, 900, 100, -40, 25, 1, 2", in the order of the
			// arguments.
			return string.Format("{0} {1}, {2}, {3}, {4}, {5}, {6}, {7}", AccountID, Balance, BalancePower,
				BlockedMargin, OpenPnL, ClosedPnL, Leverage, Commission);
		}

		#region INotifyPropertyChanged

		public event PropertyChangedEventHandler PropertyChanged;
		protected void OnPropertyChanged(string name)
		{
			// With no subscribers, the method returns without creating event args.
			if (PropertyChanged == null)
				return;

			PropertyChanged(this, new PropertyChangedEventArgs(name));
		}
		#endregion
	}
}
