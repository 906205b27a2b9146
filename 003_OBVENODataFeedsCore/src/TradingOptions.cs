/*
 * Holds one row of per-account trading limits and leverage settings, mapped to the
 * "TradingOptions" table through LinqToDB attributes and shown in a WPF property grid grouped by
 * the numbered Category names and sorted by PropertyOrder. Each setter for a persisted or
 * displayed value compares against the backing field and returns early when nothing changed, so
 * PropertyChanged fires only on real changes. The commission group is held both as an object and
 * as its nullable key, and the Commission setter keeps the two in step. The security route cache
 * is built once in the constructor and bound to this instance.
 */
using OBVENO.DataFeedsCore.Commissions;
using LinqToDB;
using LinqToDB.Data;
using LinqToDB.Mapping;
using MoreLinq;
using Newtonsoft.Json;
using System;
using System.ComponentModel;
using System.Data.SqlTypes;
using Xceed.Wpf.Toolkit.PropertyGrid;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;


namespace OBVENO.DataFeedsCore
{
    [ExpandableObject]
    [Table("TradingOptions")]
    public class TradingOptions : IEntity, INotifyPropertyChanged
    {
        #region Fields

        private long _id;
        /// <summary>
        /// Foreign key stored in the table; it mirrors _commission's Id whenever Commission is
        /// assigned, but can also be set alone.
        /// </summary>
        private long? _commissionGroupId;
        private CommissionGroup _commission;

        /// <summary>
        /// Non-zero defaults: a new instance starts at leverage 1, intraday leverage 2 and
        /// overnight positions allowed, while every limit, balance and time below starts at zero.
        /// </summary>
        private decimal _leverage = 1m;
        private decimal _intradayLeverage = 2m;
        private bool _overnightPositions = true;
        private TimeSpan _resetPnlTime;
        private SecurityRouteCache _securityRoutes;
        private int _maxPositions;
        private TimeSpan _sessionBeginTime;
        private TimeSpan _sessionEndTime;
        private int _maxPositionSize;
        private int _maxTotalPositionSize;
        private int _maxOpenOrders;
        private int _maxOrderSize;
        private decimal _blockBalance;
        private decimal _maxDrawdown;
        private bool _suspendOnDrawdown;
        private decimal _maxUnrealizedPnl;

        #endregion

        /// <summary>
        /// Every instance, including one created by LinqToDB when it reads a row, gets its own
        /// route cache that is given this options object.
        /// </summary>
        public TradingOptions()
        {
            SecurityRoutes = new SecurityRouteCache(this);
        }

        /// <summary>
        /// The key is an identity column, so the database assigns it on insert. The grid hides it.
        /// </summary>
        [PrimaryKey]
        [Identity]
        [Browsable(false)]
        public long Id
        {
            get => _id;
            set
            {
                if(_id == value)
                    return;
                _id = value;
                OnPropertyChanged(nameof(Id));
            }
        }

        /// <summary>
        /// Unlike the other properties, this setter has no equality check and raises no
        /// PropertyChanged, so grid bindings are not told when the key changes. It is also hidden
        /// from the grid, where the Commission object is edited instead.
        /// </summary>
        [Column]
        [Browsable(false)]
        public long? CommissionId
        {
            get => _commissionGroupId;
            set
            {
                _commissionGroupId = value;
            }
        }

        /// <summary>
        /// LinqToDB joins CommissionId to CommissionGroup.Id to load this object when the
        /// association is requested.
        /// </summary>
        [Association(ThisKey = nameof(CommissionId), OtherKey = nameof(CommissionGroup.Id))]
        [Category("1. Common")]
        [PropertyOrder(1)]
        [DisplayName("Commission group")]
        public CommissionGroup Commission
        {
            get => _commission;
            set
            {
                if(_commission == value)
                    return;
                _commission = value;
                // Copies the group's key into the stored column so a save writes the chosen group.
                // Assigning null clears the key as well, e.g. a group with Id 7 gives CommissionId
                // 7 and null gives CommissionId null.
                CommissionId = value?.Id;
                OnPropertyChanged(nameof(Commission));
            }
        }

        [Column]
        [Category("1. Common")]
        [PropertyOrder(10)]
        [DisplayName("Reset PnL time")]
        public TimeSpan ResetPnlTime
        {
            get => _resetPnlTime;
            set
            {
                if(_resetPnlTime == value)
                    return;
                _resetPnlTime = value;
                OnPropertyChanged(nameof(ResetPnlTime));
            }
        }

        /// <summary>
        /// Displayed but has no Column attribute, unlike the scalar settings. The private setter
        /// means callers can change the cache's contents but not swap it for another instance.
        /// </summary>
        [Category("1. Common")]
        [PropertyOrder(20)]
        [DisplayName("Security routes")]
        public SecurityRouteCache SecurityRoutes
        {
            get => _securityRoutes;
            // Only the constructor assigns it, so the getter is never null after construction.
            private set => _securityRoutes = value;
        }

        /// <summary>
        /// Listed under the leverage category together with the two leverage values.
        /// </summary>
        [Column]
        [PropertyOrder(20)]
        [DisplayName("Begin session time")]
        [Category("2. Leverage")]
        public TimeSpan SessionBeginTime
        {
            get => _sessionBeginTime;
            set
            {
                if(_sessionBeginTime == value)
                    return;
                _sessionBeginTime = value;
                OnPropertyChanged(nameof(SessionBeginTime));
            }
        }

        [Column]
        [PropertyOrder(30)]
        [DisplayName("End session time")]
        [Category("2. Leverage")]
        public TimeSpan SessionEndTime
        {
            get => _sessionEndTime;
            set
            {
                if(_sessionEndTime == value)
                    return;
                _sessionEndTime = value;
                OnPropertyChanged(nameof(SessionEndTime));
            }
        }

        [Column]
        [PropertyOrder(40)]
        [DisplayName("Leverage")]
        [Category("2. Leverage")]
        public decimal Leverage
        {
            get => _leverage;
            set
            {
                // Decimal equality ignores scale, so setting 2.00m when the field holds 2m returns
                // here. The stored value keeps its old scale, and no event is raised.
                if(_leverage == value)
                    return;
                _leverage = value;
                OnPropertyChanged(nameof(Leverage));
            }
        }

        [Column]
        [PropertyOrder(50)]
        [DisplayName("Intraday leverage")]
        [Category("2. Leverage")]
        public decimal IntradayLeverage
        {
            get => _intradayLeverage;
            set
            {
                if(_intradayLeverage == value)
                    return;
                _intradayLeverage = value;
                OnPropertyChanged(nameof(IntradayLeverage));
            }
        }

        [Column]
        [PropertyOrder(60)]
        [DisplayName("Overnight positions")]
        [Category("3. Permission")]
        public bool OvernightPositions
        {
            get => _overnightPositions;
            set
            {
                if(_overnightPositions == value)
                    return;
                _overnightPositions = value;
                OnPropertyChanged(nameof(OvernightPositions));
            }
        }

        [Column]
        [PropertyOrder(70)]
        [DisplayName("Max positions")]
        [Category("3. Permission")]
        public int MaxPositions
        {
            get => _maxPositions;
            set
            {
                if(_maxPositions == value)
                    return;
                _maxPositions = value;
                OnPropertyChanged(nameof(MaxPositions));
            }
        }

        [Column]
        [PropertyOrder(80)]
        [DisplayName("Max position size")]
        [Category("3. Permission")]
        public int MaxPositionSize
        {
            get => _maxPositionSize;
            set
            {
                if(_maxPositionSize == value)
                    return;
                _maxPositionSize = value;
                OnPropertyChanged(nameof(MaxPositionSize));
            }
        }

        /// <summary>
        /// Separate from MaxPositionSize: both are int limits stored in their own columns and
        /// edited side by side in the permission category.
        /// </summary>
        [Column]
        [PropertyOrder(80)]
        [DisplayName("Max total position size")]
        [Category("3. Permission")]
        public int MaxTotalPositionSize
        {
            get => _maxTotalPositionSize;
            set
            {
                if(_maxTotalPositionSize == value)
                    return;
                _maxTotalPositionSize = value;
                OnPropertyChanged(nameof(MaxTotalPositionSize));
            }
        }

        [Column]
        [PropertyOrder(90)]
        [DisplayName("Max open orders")]
        [Category("3. Permission")]
        public int MaxOpenOrders
        {
            get => _maxOpenOrders;
            set
            {
                if(_maxOpenOrders == value)
                    return;
                _maxOpenOrders = value;
                OnPropertyChanged(nameof(MaxOpenOrders));
            }
        }

        [Column]
        [PropertyOrder(100)]
        [DisplayName("Max order size")]
        [Category("3. Permission")]
        public int MaxOrderSize
        {
            get => _maxOrderSize;
            set
            {
                if(_maxOrderSize == value)
                    return;
                _maxOrderSize = value;
                OnPropertyChanged(nameof(MaxOrderSize));
            }
        }

        /// <summary>
        /// The grid labels this value "Block at balance", while MaxDrawdown is shown as a daily
        /// limit. SuspendOnDrawdown is an independent flag stored in its own column.
        /// </summary>
        [Column]
        [PropertyOrder(110)]
        [DisplayName("Block at balance")]
        [Category("3. Permission")]
        public decimal BlockBalance
        {
            get => _blockBalance;
            set
            {
                if(_blockBalance == value)
                    return;
                _blockBalance = value;
                OnPropertyChanged(nameof(BlockBalance));
            }
        }

        [Column]
        [PropertyOrder(120)]
        [DisplayName("Max daily drawdown")]
        [Category("3. Permission")]
        public decimal MaxDrawdown
        {
            get => _maxDrawdown;
            set
            {
                if(_maxDrawdown == value)
                    return;
                _maxDrawdown = value;
                OnPropertyChanged(nameof(MaxDrawdown));
            }
        }

        [Column]
        [PropertyOrder(125)]
        [DisplayName("Suspend on drawdown")]
        [Category("3. Permission")]
        public bool SuspendOnDrawdown
        {
            get => _suspendOnDrawdown;
            set
            {
                if(_suspendOnDrawdown == value)
                    return;
                _suspendOnDrawdown = value;
                OnPropertyChanged(nameof(SuspendOnDrawdown));
            }
        }

        [Column]
        [PropertyOrder(130)]
        [DisplayName("Max unrealized PnL")]
        [Category("3. Permission")]
        public decimal MaxUnrealizedPnL
        {
            get => _maxUnrealizedPnl;
            set
            {
                if(_maxUnrealizedPnl == value)
                    return;
                _maxUnrealizedPnl = value;
                OnPropertyChanged(nameof(MaxUnrealizedPnL));
            }
        }

        /// <summary>
        /// Fixed tag returned for every instance. It is the IEntity member that identifies this
        /// record kind, and it is hidden from the grid.
        /// </summary>
        [Browsable(false)]
        public EntityType EntityType => EntityType.TradingOptions;

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            // Reads the delegate once into a local, so the null check and the invoke use the same
            // value even if another thread unsubscribes in between.
            var handler = PropertyChanged;
            handler?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Returns empty text for every instance, so wherever the grid or another caller formats
        /// this object as a string, nothing is shown.
        /// </summary>
        public override string ToString()
        {
            return string.Empty;
        }
    }
}
