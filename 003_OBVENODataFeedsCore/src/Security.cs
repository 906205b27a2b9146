/*
 * Holds one tradable instrument as a LinqToDB row of the Security table, together with a filter
 * object whose fields mirror its identifying properties. Only the properties marked Column are
 * tagged for the table; prices, volumes, margins and limits carry no attribute and are set at run
 * time by callers. Setting TickSize also recomputes Digits, which has no other public setter. Of
 * all the setters, only Code, Exchange and Instrument raise PropertyChanged, so UI bound to the
 * other properties does not refresh on their changes.
 */
using System;
using System.ComponentModel;
using LinqToDB.Mapping;
using Utils.Common;

namespace OBVENO.DataFeedsCore
{
	[Table("Security")]
	public class Security : IEntity, INotifyPropertyChanged
	{
		private string _secStrId;
		private DateTime _expiration;
		private SecType _type;

		private decimal _tickSize;
		private decimal _tickCost;
		private decimal _lotSize;
		private int _digits;
		private decimal _minPrice;
		private decimal _maxPrice;

		private decimal _marginBuy;
		private decimal _marginSell;
		private long _id;

		/// <summary>
		/// These start empty rather than null, so a fresh Security's ToString yields " ()" instead
		/// of relying on how null is formatted.
		/// </summary>
		private string _securityDescription = string.Empty;
		private string _securityExchange = string.Empty;
		private string _securityInstrument = string.Empty;
		private long _isinId;

		private decimal _bestAskPrice;
		private decimal _bestAskVolume;
		private decimal _bestBidPrice;
		private decimal _bestBidVolume;
		private decimal _lastTradePrice;
		private decimal _lastTradeVolume;

		private decimal _priceMultiplier;
		private decimal _openInterest;

		#region Constructors

		/// <summary>
		/// A new instance defaults to a future, with PriceMultiplier and LotSize of 1; the other
		/// numeric fields stay 0.
		/// </summary>
		public Security()
		{
			Type = SecType.Future;

			PriceMultiplier = 1;
			LotSize = 1;
		}

		#endregion

		public EntityType EntityType => EntityType.Security;

		/// <summary>
		/// The string key maps to the column named "Id"; the long Id property below is a separate
		/// value with no column attribute.
		/// </summary>
		[Column("Id"), PrimaryKey]
		public string SecurityId
		{
			get => _secStrId;
			set => _secStrId = value;
		}

		[Column]
		public string Code
		{
			get => _securityDescription;
			set
			{
				_securityDescription = value;
				OnPropertyChanged(nameof(Code));
			}
		}

		[Column]
		public string Exchange
		{
			get => _securityExchange;
			set
			{
				_securityExchange = value;
				OnPropertyChanged(nameof(Exchange));
			}
		}

		[Column]
		public string Instrument
		{
			get => _securityInstrument;
			set
			{
				_securityInstrument = value;
				OnPropertyChanged(nameof(Instrument));
			}
		}

		[Column]
		public DateTime Expiration
		{
			get => _expiration;
			set => _expiration = value;
		}

		[Column]
		public SecType Type
		{
			get => _type;
			set => _type = value;
		}

		[Column]
		public decimal TickSize
		{
			get => _tickSize;
			set
			{
				_tickSize = value;
				// Digits is derived from the tick size through the GetDigits extension each time
				// TickSize is assigned, so it follows the most recent tick size.
				Digits = value.GetDigits();
			}
		}

		[Column]
		public decimal TickCost
		{
			get => _tickCost;
			set => _tickCost = value;
		}

		[Column]
		public decimal LotSize
		{
			get => _lotSize;
			set => _lotSize = value;
		}

		/// <summary>
		/// Read-only from outside and not tagged as a column; its value comes only from the
		/// TickSize setter.
		/// </summary>
		public int Digits
		{
			get => _digits;
			private set => _digits = value;
		}

		public decimal MinPrice
		{
			get => _minPrice;
			set => _minPrice = value;
		}

		public decimal MaxPrice
		{
			get => _maxPrice;
			set => _maxPrice = value;
		}

		public decimal MarginBuy
		{
			get => _marginBuy;
			set => _marginBuy = value;
		}

		public decimal MarginSell
		{
			get => _marginSell;
			set => _marginSell = value;
		}

		public long Id
		{
			get => _id;
			set => _id = value;
		}

		public long IsinId
		{
			get => _isinId;
			set => _isinId = value;
		}

		public decimal BestAskPrice
		{
			get => _bestAskPrice;
			set => _bestAskPrice = value;
		}

		public decimal BestAskVolume
		{
			get => _bestAskVolume;
			set => _bestAskVolume = value;
		}

		public decimal BestBidPrice
		{
			get => _bestBidPrice;
			set => _bestBidPrice = value;
		}

		public decimal BestBidVolume
		{
			get => _bestBidVolume;
			set => _bestBidVolume = value;
		}

		public decimal LastTradePrice
		{
			get => _lastTradePrice;
			set => _lastTradePrice = value;
		}

		public decimal LastTradeVolume
		{
			get => _lastTradeVolume;
			set => _lastTradeVolume = value;
		}

		public decimal PriceMultiplier
		{
			get => _priceMultiplier;
			set => _priceMultiplier = value;
		}

		public decimal OpenInterest
		{
			get => _openInterest;
			set => _openInterest = value;
		}

		/// <summary>
		/// With Instrument empty, Code "ABC" and Exchange "XYZ" give "ABC (XYZ)"; any non-empty
		/// Instrument is returned alone.
		/// </summary>
		public override string ToString()
		{
			return !string.IsNullOrEmpty(Instrument)
				? Instrument
				: string.Format("{0} ({1})", Code, Exchange);
		}

		/// <summary>
		/// The event is read once into a local, so the null check and the call use the same
		/// delegate.
		/// </summary>
		protected void OnPropertyChanged(string name)
		{
			var handler = PropertyChanged;
			handler?.Invoke(this, new PropertyChangedEventArgs(name));
		}

		public event PropertyChangedEventHandler PropertyChanged;
	}

	/// <summary>
	/// Plain holder of lookup criteria; every member is a simple field accessor with no validation.
	/// </summary>
	public class SecurityFilter
	{
		private string _code;
		private string _exchange;
		private string _id;
		private SecType _type;
		private bool _customInstruments;

		public string Code
		{
			get => _code;
			set => _code = value;
		}

		public string Exchange
		{
			get => _exchange;
			set => _exchange = value;
		}

		public string Id
		{
			get => _id;
			set => _id = value;
		}

		/// <summary>
		/// Unlike Security, no constructor sets this, so it starts at default(SecType).
		/// </summary>
		public SecType Type
		{
			get => _type;
			set => _type = value;
		}

		public override string ToString()
		{
			// Null members format as empty text, so Id "1" with null Code and Exchange gives "1
			// ".
			return string.Format("{0} {1} {2}", Id, Code, Exchange);
		}

		public bool IsCustomInstrument
		{
			get => _customInstruments;
			set => _customInstruments = value;
		}
	}
}
