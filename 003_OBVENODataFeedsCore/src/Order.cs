namespace OBVENO.DataFeedsCore
{
	using System;
	using System.ComponentModel;

	using LinqToDB.Mapping;

	/// <summary>
	/// An order: ExtId is the connector's own id, Id the exchange's. Equality stays by reference.
	/// </summary>
	[Table("Order")]
	public class Order : IEntity, INotifyPropertyChanged
	{
		/// <summary>
		/// Id starts empty rather than null, so Id is a string even before it is assigned.
		/// </summary>
		private string _id = string.Empty;
		private OrderStates _state;
		private decimal _unfilled;
		private DateTime _time;
		private Security _security;
		private Portfolio _portfolio;

		public EntityType EntityType => EntityType.Order;

		/// <summary>
		/// DatabaseManager.LastExtId takes the maximum of this key.
		/// </summary>
		[PrimaryKey]
		public long ExtId { get; set; }

		[Column]
		public string Id
		{
			get => _id;
			set
			{
				_id = value;
				OnPropertyChanged(nameof(Id));
			}
		}

		[Column(CanBeNull = false)]
		public string AccountID { get; set; }

		[Column(CanBeNull = false)]
		public string SecurityId { get; set; }

		/// <summary>
		/// Setting Portfolio also overwrites AccountID; assigning null sets AccountID to null.
		/// </summary>
		[Association(ThisKey = "AccountID", OtherKey = "AccountID")]
		public Portfolio Portfolio
		{
			get => _portfolio;
			set
			{
				_portfolio = value;
				AccountID = value?.AccountID;
			}
		}

		/// <summary>
		/// Setting Security also overwrites SecurityId; assigning null sets SecurityId to null.
		/// </summary>
		[Association(ThisKey = "SecurityId", OtherKey = "SecurityId")]
		public Security Security
		{
			get => _security;
			set
			{
				_security = value;
				SecurityId = value?.SecurityId;
			}
		}

		[Column]
		public OrderStates State
		{
			get => _state;
			set
			{
				_state = value;
				OnPropertyChanged(nameof(State));
			}
		}

		[Column]
		public OrderTypes Type { get; set; }

		[Column]
		public OrderDirections Direction { get; set; }

		[Column]
		public decimal Price { get; set; }

		[Column]
		public decimal TriggerPrice { get; set; }

		[Column]
		public decimal QuantityToFill { get; set; }

		[Column]
		public decimal Unfilled
		{
			get => _unfilled;
			set
			{
				_unfilled = value;
				OnPropertyChanged(nameof(Unfilled));
			}
		}

		/// <summary>
		/// Unlike Id, State and Unfilled, Time raises no PropertyChanged.
		/// </summary>
		[Column]
		public DateTime Time
		{
			get => _time;
			set => _time = value.CheckKind();
		}

		/// <summary>
		/// Identifier the user gave the order (read by the database cache).
		/// </summary>
		[Column]
		public long UserExtId { get; set; }

		/// <summary>
		/// Account the order was routed to; null for an emulated order (DatabaseHelper.CalcPnL).
		/// </summary>
		[Column, Nullable]
		public string RoutedAccountId { get; set; }

		public override string ToString()
		{
			return string.Format("ExtId = {0}, Id = {1}, State = {2}, Type = {3}, Direction = {4}, Price = {5}, TriggerPrice = {6}, Quantity = {7}, Unfilled = {8}, Security = {9}, Portfolio = {10}",
				ExtId, Id, State, Type, Direction, Price, TriggerPrice, QuantityToFill, Unfilled, SecurityId, AccountID);
		}

		public event PropertyChangedEventHandler PropertyChanged;

		protected void OnPropertyChanged(string name)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
		}
	}
}
