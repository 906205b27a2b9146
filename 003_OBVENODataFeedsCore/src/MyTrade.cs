namespace OBVENO.DataFeedsCore
{
	using System;
	using System.ComponentModel;

	using LinqToDB.Mapping;

	/// <summary>
	/// Информация о совершенной (полностью или частично) заявке.
	/// </summary>
	[Table("MyTrade")]
	public class MyTrade : IEntity, INotifyPropertyChanged
	{
		private DateTime _time;
		private decimal _volume;
		private decimal _openVolume;
		private Order _order;
		private Security _security;
		private Portfolio _portfolio;
		private decimal? _commission;
		private bool _isNew;

		/// <summary>
		/// Тип данных.
		/// </summary>
		public EntityType EntityType => EntityType.MyTrade;

		/// <summary>
		/// Идентификатор маршрута.
		/// </summary>
		[Column]
		public string Route { get; set; }

		/// <summary>
		/// Идентификатор портфеля.
		/// </summary>
		[Column(CanBeNull = false)]
		public string AccountID { get; set; }

		/// <summary>
		/// Идентификатор инструмента.
		/// </summary>
		[Column(CanBeNull = false)]
		public string SecurityId { get; set; }

		/// <summary>
		/// Идентификатор сделки.
		/// </summary>
		[PrimaryKey]
		public string Id { get; set; }

		/// <summary>
		/// Идентификатор заявки.
		/// </summary>
		[Column(CanBeNull = false)]
		public string OrderId { get; set; }

		/// <summary>
		/// Направление заявки.
		/// </summary>
		[Column]
		public OrderDirections OrderDirection { get; set; }

		/// <summary>
		/// Цена.
		/// </summary>
		[Column]
		public decimal Price { get; set; }

		/// <summary>
		/// Время регистрации.
		/// </summary>
		[Column]
		public DateTime Time
		{
			get => _time;
			// Each assigned time goes through CheckKind before it is stored.
			set => _time = value.CheckKind();
		}

		/// <summary>
		/// Объем.
		/// </summary>
		[Column]
		public decimal Volume
		{
			get => _volume;
			set
			{
				// Setting the same Volume again returns early, so OpenVolume that was reduced
				// elsewhere is not reset.
				if (_volume == value)
					return;

				_volume = value;

				// Setting Volume also resets OpenVolume to the same value, so a trade starts fully
				// open; OpenVolume is set on its own after that.
				OpenVolume = value;
			}
		}

		/// <summary>
		/// Открытый объем.
		/// </summary>
		[Column]
		public decimal OpenVolume
		{
			get => _openVolume;
			set
			{
				if (_openVolume == value)
					return;

				_openVolume = value;

				// OpenVolume raises a change notification, but Volume itself does not.
				OnPropertyChanged(nameof(OpenVolume));
			}
		}

		/// <summary>
		/// Заявка.
		/// </summary>
		[Association(ThisKey = "OrderId", OtherKey = "Id")]
		public Order Order
		{
			get => _order;
			set
			{
				_order = value;

				// Assigning null keeps the old OrderId, unlike Security and Portfolio, which clear
				// their key ids.
				if (value != null)
					OrderId = value.Id;
			}
		}

		/// <summary>
		/// Инструмент, на который зарегистрирована заявка.
		/// </summary>
		[Association(ThisKey = "SecurityId", OtherKey = "SecurityId")]
		public Security Security
		{
			get => _security;
			set
			{
				_security = value;
				// SecurityId follows the security so the mapped column and the association stay in
				// step; null clears it.
				SecurityId = value?.SecurityId;
				OnPropertyChanged(nameof(Security));
			}
		}

		/// <summary>
		/// Портфель.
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
		/// Владелец, создавший эту сделку
		/// </summary>
		public object Parent { get; set; }

		/// <summary>
		/// Комиссия.
		/// </summary>
		[Column]
		public decimal? Commission
		{
			get => _commission;
			set
			{
				_commission = value;

				OnPropertyChanged(nameof(Commission));
			}
		}

		/// <summary>
		/// Признак новой сделки.
		/// </summary>
		public bool IsNew
		{
			get => _isNew;
			set => _isNew = value;
		}

		/// <summary>
		/// <see cref="object.ToString"/>.
		/// </summary>
		public override string ToString()
		{
			return
				string.Format(
					LocalizeStrings.TradeDescription,
					Order == null ? string.Empty : Order.Id, 
					Order == null ? 0L : Order.ExtId,
					Id,
					OrderDirection,
					Security == null ? SecurityId : Security.ToString(),
					Price,
					Volume);
		}

		#region INotifyPropertyChanged

		/// <summary>
		/// Обработчик измения свойства <see cref="P:System.ComponentModel.INotifyPropertyChanged.PropertyChanged"/>.
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Вызвать событие <see cref="PropertyChanged"/>.
		/// </summary>
		/// <param name="name">Название свойства.</param>
		protected void OnPropertyChanged(string name)
		{
			// Handlers are read once, so the null check and the call see the same delegate.
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
		}

		#endregion
	}
}
