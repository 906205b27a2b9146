/*
 * Represents the holding of one security in one account, keyed by the pair AccountID and
 * SecurityId, and reports changes to its figures through PropertyChanged. Each notifying setter
 * returns early when the value is unchanged, so events fire only on real changes. Setting Volume
 * also updates IsInPosition, and linking a Portfolio or Security copies its id into the key.
 * OpenVolume, CurrentBuy, CurrentSell, IsInPosition and Commission carry no Column attribute,
 * unlike the stored figures.
 */
namespace OBVENO.DataFeedsCore
{
	using System.ComponentModel;
	using LinqToDB.Mapping;

	[Table(Name="Position")]
	public class Position : IEntity, INotifyPropertyChanged
	{
		private Portfolio portfolio;

		private Security security;

		private decimal averagePrice;

		private decimal unrealizedPnL;

		private decimal realizedPnL;

		private decimal volume;

		private decimal openVolume;

		private decimal currentBuy;

		private decimal currentSell;

		private bool isInPosition;

		private decimal commission;

		private TPlusLimits? tPlusLimit;

		private PositionAveragePriceValueTypes averagePriceValueType;

		[PrimaryKey(1)]
		[Column(CanBeNull=false)]
		public string AccountID
		{
			get;
			set;
		}

		[PrimaryKey(2)]
		[Column(CanBeNull=false)]
		public string SecurityId
		{
			get;
			set;
		}

		[Association(ThisKey="AccountID", OtherKey="AccountID")]
		public Portfolio Portfolio
		{
			get
			{
				return this.portfolio;
			}
			set
			{
				this.portfolio = value;
				// A null portfolio unlinks the object but keeps the previous AccountID, so the key
				// is not lost.
				if (value == null)
				{
					return;
				}
				this.AccountID = value.AccountID;
			}
		}

		[Association(ThisKey="SecurityId", OtherKey="SecurityId")]
		public Security Security
		{
			get
			{
				return this.security;
			}
			set
			{
				this.security = value;
				// As with Portfolio, assigning null leaves SecurityId as it was.
				if (value == null)
				{
					return;
				}
				this.SecurityId = value.SecurityId;
			}
		}

		[Column]
		public decimal AveragePrice
		{
			get
			{
				return this.averagePrice;
			}
			set
			{
				// The notifying setters below share this pattern: an equal value returns before
				// the field or any event is touched.
				if (this.averagePrice == value)
				{
					return;
				}
				this.averagePrice = value;
				this.OnPropertyChanged(StringLookup.gl(1746681809));
			}
		}

		[Column]
		public decimal UnrealizedPnL
		{
			get
			{
				return this.unrealizedPnL;
			}
			set
			{
				if (this.unrealizedPnL == value)
				{
					return;
				}
				this.unrealizedPnL = value;
				this.OnPropertyChanged(StringLookup.gl(1746681404));
			}
		}

		[Column]
		public decimal RealizedPnL
		{
			get
			{
				return this.realizedPnL;
			}
			set
			{
				if (this.realizedPnL == value)
				{
					return;
				}
				this.realizedPnL = value;
				this.OnPropertyChanged(StringLookup.gl(1746681352));
			}
		}

		[Column]
		public decimal Volume
		{
			get
			{
				return this.volume;
			}
			set
			{
				if (this.volume == value)
				{
					return;
				}
				this.volume = value;
				// IsInPosition is set before this property's own event, so listeners to Volume
				// already see the updated flag; any nonzero value, long or short, counts as in
				// position.
				this.IsInPosition = value != 0m;
				this.OnPropertyChanged(StringLookup.gl(1746681370));
			}
		}

		public decimal OpenVolume
		{
			get
			{
				return this.openVolume;
			}
			set
			{
				if (this.openVolume == value)
				{
					return;
				}
				this.openVolume = value;
				this.OnPropertyChanged(StringLookup.gl(1746680562));
			}
		}

		public decimal CurrentBuy
		{
			get
			{
				return this.currentBuy;
			}
			set
			{
				if (this.currentBuy == value)
				{
					return;
				}
				this.currentBuy = value;
				this.OnPropertyChanged(StringLookup.gl(1746681455));
			}
		}

		public decimal CurrentSell
		{
			get
			{
				return this.currentSell;
			}
			set
			{
				if (this.currentSell == value)
				{
					return;
				}
				this.currentSell = value;
				this.OnPropertyChanged(StringLookup.gl(1746681464));
			}
		}

		public bool IsInPosition
		{
			get
			{
				return this.isInPosition;
			}
			set
			{
				if (this.isInPosition == value)
				{
					return;
				}
				this.isInPosition = value;
				this.OnPropertyChanged(StringLookup.gl(1746680953));
			}
		}

		/// <summary>
		/// A plain untyped slot with no change notification.
		/// </summary>
		public object Parent
		{
			get;
			set;
		}

		public decimal Commission
		{
			get
			{
				return this.commission;
			}
			set
			{
				if (this.commission == value)
				{
					return;
				}
				this.commission = value;
				this.OnPropertyChanged(StringLookup.gl(1746690463));
			}
		}

		/// <summary>
		/// The T+ limit this position is kept for; null for the plain position.
		/// </summary>
		public TPlusLimits? TPlusLimit
		{
			// Unlike the other figures, setting this raises no PropertyChanged event.
			get => this.tPlusLimit;
			set => this.tPlusLimit = value;
		}

		public PositionAveragePriceValueTypes AveragePriceValueType
		{
			get => this.averagePriceValueType;
			set
			{
				if (this.averagePriceValueType == value)
				{
					return;
				}
				this.averagePriceValueType = value;
				this.OnPropertyChanged(nameof(AveragePriceValueType));
			}
		}

		public EntityType EntityType
		{
			get
			{
				return EntityType.Position;
			}
		}

		public Position Clone()
		{
			// This is a shallow copy, so the clone shares the Portfolio and Security objects and
			// also the PropertyChanged delegate; handlers subscribed to this instance receive
			// events raised by the clone.
			return (Position)base.MemberwiseClone();
		}

		public override string ToString()
		{
			object[] args = new object[6];
			// Prefers the linked portfolio's AccountID and the security's Code, and falls back to
			// the stored key ids when no object is linked.
			args[0] = ((this.Portfolio != null) ? this.Portfolio.AccountID : this.AccountID);
			args[1] = ((this.Security != null) ? this.Security.Code : this.SecurityId);
			args[2] = this.Volume;
			args[3] = this.RealizedPnL;
			args[4] = this.UnrealizedPnL;
			args[5] = this.AveragePrice;
			return string.Format(StringLookup.gl(1746681418), args);
		}

		public event PropertyChangedEventHandler PropertyChanged;

		protected void OnPropertyChanged(string name)
		{
			// Reading the delegate into a local first means that a handler removed on another
			// thread between the check and the call cannot cause a null invocation.
			PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
			if (propertyChanged != null)
			{
				propertyChanged(this, new PropertyChangedEventArgs(name));
			}
		}
	}
}
