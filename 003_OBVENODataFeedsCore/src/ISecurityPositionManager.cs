namespace OBVENO.DataFeedsCore
{
	/// <summary>
	/// Менеджер позиции по торговому инструменту.
	/// </summary>
	public interface ISecurityPositionManager
	{
		/// <summary>
		/// Позиция, которой управляет данный объект.
		/// </summary>
		Position Position { get; }

		/// <summary>
		/// Проинициализировано ли начальным состоянием значение позиции.
		/// </summary>
		bool IsPositionInitialized { get; }

		/// <summary>
		/// Очистить очереди трейдов.
		/// </summary>
		void Clear();

		/// <summary>
		/// Взять признак того, что значения позиции изменились с последнего момента взятия этого признака.
		/// </summary>
		bool GetIsChanged();

		/// <summary>
		/// Требуется ли подписка на Level1 для подсчета Unrealized PnL.
		/// </summary>
		bool GetIsNeedSubscribeLevel1();

		/// <summary>
		/// Обновить позицию данными с сервера.
		/// </summary>
		bool Update(decimal? volume = null, decimal? averagePrice = null, decimal? openedPnL = null, decimal? closedPnL = null, decimal? commission = null, decimal? openVolume = null);

		/// <summary>
		/// Обновить среднюю цену позиции по истории трейдов.
		/// </summary>
		bool UpdateAveragePriceByTrades();

		/// <summary>
		/// Обновить Unrealized PnL позиции.
		/// </summary>
		bool UpdateOpenPnL(Security security, MarketDataType type, decimal price);

		/// <summary>
		/// Обработать ордер.
		/// </summary>
		bool Process(Order order);

		/// <summary>
		/// Обработать сделку.
		/// </summary>
		bool Process(MyTrade trade);

		/// <summary>
		/// Задать значение средней цены.
		/// </summary>
		void SetAveragePrice(decimal avgPrice);
	}
}
