/*
 * Models a user group for LinqToDB mapping and property-grid editing: an optional parent group
 * forming a hierarchy, a list of exchanges, trading options and a stored portfolio counter.
 * Setters that check for equality return early on an equal value and otherwise raise
 * PropertyChanged. The Parent and TradingOptions setters also copy the related object's Id into
 * their nullable key columns, and unlike User.Group they clear the key when given null.
 */
namespace OBVENO.DataFeedsCore
{
    using System.Collections.Generic;
    using System.ComponentModel;
    using LinqToDB.Data;
    using LinqToDB.Mapping;
    using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

    [Table(nameof(UserGroup))]
    public class UserGroup : IEntity, INotifyPropertyChanged
    {
        #region fields

        private long id;
        private string code;
        /// <summary>
        /// A stored counter only; nothing in this class reads or increments it.
        /// </summary>
        private int lastPortfolioNumber;
        private string name;
        private string description;
        private long? parentId;
        private UserGroup parent;
        private List<Exchange> exchanges;
        /// <summary>
        /// Starts as a fresh instance while tradingOptionsId stays null; the key is only filled
        /// when the TradingOptions setter runs with a different object.
        /// </summary>
        private TradingOptions tradingOptions = new TradingOptions();
        private long? tradingOptionsId;

        #endregion

        /// <summary>
        /// Creates Exchanges empty, since the property has neither a Column nor an Association
        /// attribute.
        /// </summary>
        public UserGroup()
        {
            this.Exchanges = new List<Exchange>();
        }

        #region Public properties

        [PrimaryKey, Identity]
        [Browsable(false)]
        public long Id
        {
            get => this.id;
            set
            {
                if (this.id == value)
                {
                    return;
                }

                this.id = value;

                this.OnPropertyChanged(nameof(this.Id));
            }
        }

        [Category("1. Group")]
        [Column]
        [DisplayName("Code")]
        [PropertyOrder(20)]
        public string Code
        {
            get => this.code;
            set
            {
                if (this.code == value)
                {
                    return;
                }

                this.code = value;

                this.OnPropertyChanged(nameof(this.Code));
            }
        }

        [Category("1. Group")]
        [Column]
        [DisplayName("Last account number")]
        [PropertyOrder(30)]
        public int LastPortfolioNumber
        {
            get => this.lastPortfolioNumber;
            set
            {
                if (this.lastPortfolioNumber == value)
                {
                    return;
                }

                this.lastPortfolioNumber = value;

                this.OnPropertyChanged(nameof(this.LastPortfolioNumber));
            }
        }

        [Category("1. Group")]
        [Column]
        [DisplayName("Name")]
        [PropertyOrder(10)]
        public string Name
        {
            get => this.name;
            set
            {
                if (this.name == value)
                {
                    return;
                }

                this.name = value;

                this.OnPropertyChanged(nameof(this.Name));
            }
        }

        [Category("1. Group")]
        [Column]
        [Nullable]
        [DisplayName("Description")]
        [PropertyOrder(40)]
        public string Description
        {
            get => this.description;
            set
            {
                if (this.description == value)
                {
                    return;
                }

                this.description = value;

                this.OnPropertyChanged(nameof(this.Description));
            }
        }

        [Browsable(false)]
        [Column]
        public long? ParentId
        {
            get => this.parentId;
            // A plain setter: it raises no PropertyChanged and leaves the Parent object unchanged.
            set => this.parentId = value;
        }

        [Category("2. Common")]
        [DisplayName("Parent group")]
        [Association(ThisKey = nameof(ParentId), OtherKey = nameof(UserGroup.Id))]
        [PropertyOrder(10)]
        public UserGroup Parent
        {
            get => this.parent;
            set
            {
                if (this.parent == value)
                {
                    return;
                }

                this.parent = value;

                // Null clears the key: Parent = null gives ParentId null, so the group becomes a
                // root. Nothing here stops a group from naming itself or a descendant as its
                // parent.
                this.ParentId = value?.Id;

                this.OnPropertyChanged(nameof(this.Parent));
            }
        }

        [DisplayName("Exchanges")]
        [Category("2. Common")]
        [PropertyOrder(30)]
        public List<Exchange> Exchanges
        {
            get => this.exchanges;
            set
            {
                // Compares references, so adding to or removing from the current list raises no
                // notification; only assigning a different list does.
                if (this.exchanges == value)
                {
                    return;
                }

                this.exchanges = value;

                this.OnPropertyChanged(nameof(this.Exchanges));
            }
        }

        [Browsable(false)]
        [Column]
        public long? TradingOptionsId
        {
            get => this.tradingOptionsId;
            set => this.tradingOptionsId = value;
        }

        [PropertyOrder(40)]
        [Category("2. Common")]
        [DisplayName("Risk parameters")]
        public TradingOptions TradingOptions
        {
            get => this.tradingOptions;
            set
            {
                if (this.tradingOptions == value)
                {
                    return;
                }

                this.tradingOptions = value;

                // Same rule as Parent: null clears TradingOptionsId, while another object copies
                // its Id.
                this.TradingOptionsId = value?.Id;

                this.OnPropertyChanged(nameof(this.TradingOptions));
            }
        }

        #endregion

        [Browsable(false)]
        public EntityType EntityType => EntityType.UserGroup;

        /// <summary>
        /// Returns Name as is, which may be null for a group that has not been named.
        /// </summary>
        public override string ToString() => this.Name;

        #region INotifyPropertyChanged implementation

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName) =>
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        
        #endregion
    }
}
