namespace OBVENO.DataFeedsCore
{
	using System;

	/// <summary>
	/// Запись в стакан.
	/// </summary>
	public class MarketDepth : IEntity, IMarketDepth
	{
		/// <summary>
		/// Создать <see cref="MarketDepth"/>.
		/// </summary>
		public MarketDepth()
		{
			// ECN starts as an empty string rather than null, so callers can read it without a
			// null check; Price and Volume default to zero.
			ECN = string.Empty;
		}

		/// <summary>
		/// Тип данных.
		/// </summary>
		public EntityType EntityType => EntityType.MarketDepth;

		/// <summary>
		/// Идентификатор торгового центра.
		/// </summary>
		public string ECN { get; set; }

		/// <summary>
		/// Цена.
		/// </summary>
		public decimal Price { get; set; }

		/// <summary>
		/// Объем заявки.
		/// </summary>
		public decimal Volume { get; set; }

		/// <summary>
		/// Количество заявок.
		/// </summary>
		public int OrdersCount { get; set; }

		/// <summary>
		/// Дата и время записи.
		/// </summary>
		public DateTime Time { get; set; }

		/// <summary>
		/// Тип записи.
		/// </summary>
		public MarketDataType Type { get; set; }

		/// <summary>
		/// Инструмент.
		/// </summary>
		public Security Security { get; set; }

		public bool IsAsk => Type == MarketDataType.Ask;

		public bool IsBid => Type == MarketDataType.Bid;

		/// <summary>
		/// <see cref="object.ToString"/>.
		/// </summary>
		public override string ToString()
		{
			// Time, Type, Price, Volume and the security are joined with dashes; ECN and
			// OrdersCount are left out of the text.
			return string.Format("{0}-{1}-P:{2},V:{3}-{4}", Time, Type, Price, Volume, Security);
		}
	}
}
