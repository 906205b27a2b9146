namespace OBVENO.DataFeedsCore
{
	using System;

	using Utils.Common.Logging;

	using BRARIVIA.Attributes;
	using BRARIVIA.Attributes.Editors;

	using static PositionAveragePriceValueTypes;

	/// <summary>
	/// Инструмент для подсчета позиции по средней цене входа и объему. 
	/// VWAP Volume Weighted Average Value
	/// Расчитывается в Level1 клиента.
	/// </summary>
	public class SecurityPositionManager : ISecurityPositionManager
	{
		/// <summary>
		/// Receives the info and debug records written by Update, SetAveragePrice,
		/// UpdateUnrealizedPnL and GetAveragePriceValueType.
		/// </summary>
		private readonly ILoggerSource logger;

		/// <summary>
		/// Both trade queues are created on the first Update call, not in the constructor, so
		/// Process and SetAveragePrice need Update to have run first.
		/// </summary>
		private PositionTradesQueue tradesQueue;
		/// <summary>
		/// Built with the position's OpenVolume as it stood on the first Update; later changes to
		/// OpenVolume do not reach this queue.
		/// </summary>
		private PnLTradesQueue pnlTradesQueue;

		/// <summary>
		/// Snapshot of the last values handed out by GetIsChanged; both start at zero, so a
		/// position that is still flat at zero reports no change on the first call.
		/// </summary>
		private decimal lastAveragePrice;
		private decimal lastVolume;

		/// <summary>
		/// Set once and never cleared here, so GetIsNeedSubscribeLevel1 answers true at most once
		/// for this manager.
		/// </summary>
		private bool isLevel1Subscribed;

		//Защита синглтона объекта позиции. В случаях если объект позиции может быть расшарен между различными клиентами 
		//(как например в случае серверной части), для потоко-безопасности есть два выхода:
		//- создавать для каждой позиции свой объект SecurityPositionManager (более дружественно в клиент-серверной части)
		//- создавать для каждого аккаунта свой объект позиции для каждого инструмента (тогда и позиции и менеджер Security-позиции будут од-ти)
		private readonly Position position;

		//Инициализирована ли позиция начальными значениями: полностью загруженными трейдами, или начальным значением позиции
		private bool isPositionInitialized;

		/// <summary>
		/// Each of these four flags says whether this manager computes the value from trades and
		/// quotes (true) or takes it as sent by the server through Update (false).
		/// </summary>
		private bool calculateVolume;
		private bool calculateAveragePrice;
		private bool calculateOpenedPnL;
		private bool calculateClosedPnL;

		/// <summary>
		/// Both arguments are required; the trade queues are built later, by the first Update.
		/// </summary>
		public SecurityPositionManager(ILoggerSource logger, Position position)
		{
			if (logger == null)
				throw new ArgumentNullException("logger");
			if (position == null)
				throw new ArgumentNullException("position");

			this.logger = logger;
			this.position = position;
		}

		#region Properties

		/// <summary>
		/// Позиция, которой управляет данный объект.
		/// </summary>
		public Position Position
		{
			get { return this.position; }
		}

		/// <summary>
		/// Проинициализировано ли начальным состоянием значение позиции.
		/// </summary>
		public bool IsPositionInitialized
		{
			get { return this.isPositionInitialized; }
		}

		/// <summary>
		/// Private because only Update may mark the position as initialized.
		/// </summary>
		private void SetIsPositionInitialized(bool value)
		{
			this.isPositionInitialized = value;
		}

		/// <summary>
		/// Тип средней цены позиции.
		/// </summary>
		public PositionAveragePriceValueTypes AveragePriceValueType
		{
			get { return this.Position.AveragePriceValueType; }
			set 
			{ 
				this.Position.AveragePriceValueType = value;
			}
		}

		/// <summary>
		/// Значение средней цены по позиции.
		/// </summary>
		public decimal AveragePrice
		{
			get { return this.Position.AveragePrice; }
			set
			{
				this.Position.AveragePrice = value;
			}
		}

		/// <summary>
		/// Значение текущего объема по позиции.
		/// </summary>
		public decimal Volume
		{
			get { return this.Position.Volume; }
			set 
			{
				this.Position.Volume = value;
			}
		}

		/// <summary>
		/// Считается ли значение текущего объема по позиции по торговым сообщениям. Иначе за подсчет объема отвечает другой модуль (например серверная часть).
		/// </summary>
		public bool CalculateVolume
		{
			get { return this.calculateVolume; }
			set { this.calculateVolume = value; }
		}
		/// <summary>
		/// Считается ли значение средней цены по позиции по торговым сообщениям. Иначе за подсчет средней цены отвечает другой модуль (например серверная часть).
		/// </summary>
		public bool CalculateAveragePrice
		{
			get { return this.calculateAveragePrice; }
			set { this.calculateAveragePrice = value; }
		}

		/// <summary>
		/// Считается ли значение Unrealized PnL позиции модулем торговли. Иначе за подсчет Unrealised PnL отвечает другой модуль (например серверная часть). 
		/// </summary>
		public bool CalculateOpenedPnL
		{
			get { return this.calculateOpenedPnL; }
			set { this.calculateOpenedPnL = value; }
		}

		/// <summary>
		/// Считается ли значение Closed PnL позиции модулем торговли. Иначе за подсчет Closed PnL отвечает другой модуль (например серверная часть).
		/// </summary>
		public bool CalculateClosedPnL
		{
			get { return this.calculateClosedPnL; }
			set { this.calculateClosedPnL = value; }
		}

		#endregion

		#region ISecurityPositionManager

		/// <summary>
		/// Empties the trade queues but leaves Volume, AveragePrice and the PnL values on the
		/// position as they are.
		/// </summary>
		public void Clear()
		{
			if (this.tradesQueue != null)
				this.tradesQueue.Clear();

			if (this.pnlTradesQueue != null)
				this.pnlTradesQueue.Clear();
		}

		/// <summary>
		/// Взять признак того, что значения позиции изменились с последнего момента взятия этого признака.
		/// </summary>
		public bool GetIsChanged()
		{
			// Compares only average price and volume, so changes in PnL or commission alone do not
			// count as a change here.
			if (this.lastAveragePrice == this.AveragePrice && this.lastVolume == this.Volume)
				return false;

			this.lastAveragePrice = this.AveragePrice;
			this.lastVolume = this.Volume;

			return true;
		}

		/// <summary>
		/// True only when open PnL is computed here, the position is not flat and no subscription
		/// has been asked for yet. It sets the subscribed flag, so the caller must subscribe when
		/// it gets true.
		/// </summary>
		public bool GetIsNeedSubscribeLevel1()
		{
			var value = this.CalculateOpenedPnL && !this.isLevel1Subscribed && this.Volume != 0;
			if (value)
				this.isLevel1Subscribed = true;

			return value;
		}

		/// <summary>
		/// Обновить позицию данными с сервера.
		/// </summary>
		/// <returns>Произошло ли реальное обновление значений позиции?</returns>
		public bool Update(decimal? volume = null, decimal? averagePrice = null, decimal? openedPnL = null, decimal? closedPnL = null, decimal? commission = null, decimal? openVolume = null)
		{
			// A null argument also differs from any current value, so this record is written
			// whenever volume, average price or open volume is left out.
			if (this.Volume != volume ||
				this.AveragePrice != averagePrice ||
				this.Position.OpenVolume != openVolume)
				LoggerHelper.LogInfo(this.logger, "DataFeedsContext::Update", this.Position.Security.SecurityId, this.Position.Portfolio.AccountID, volume, averagePrice, openedPnL, closedPnL, commission, openVolume);

			var isChanged = false;

			// Must run first: it creates the trade queues that the later steps and Process rely
			// on, and it sets OpenVolume before the volume and price are handled.
			UpdateOpenVolume(openVolume, ref isChanged);
			UpdateVolume(volume, ref isChanged);
			// With a computed average price, this recalculates only when an earlier step already
			// set isChanged, so the order of these calls matters.
			UpdateAveragePrice(averagePrice, ref isChanged);
			UpdatePnL(openedPnL, closedPnL, ref isChanged);
			UpdateCommission(commission, ref isChanged);

			// The first Update always reports a change and marks the position initialized, even
			// when every argument is null.
			if (!this.IsPositionInitialized)
			{
				isChanged = true;
				this.SetIsPositionInitialized(true);
			}

			return isChanged;
		}

		/// <summary>
		/// Обновить среднюю цену позиции по истории трейдов.
		/// </summary>
		/// <returns>Произошло ли реальное обновление средней цены?</returns>
		public bool UpdateAveragePriceByTrades()
		{
			if (!this.CalculateAveragePrice)
				return false;

			return this.UpdateAveragePriceFromTrades(false);
		}

		/// <summary>
		/// The security, market data type and price are used only for the null check; the PnL is
		/// computed from the position's own security quotes.
		/// </summary>
		public bool UpdateOpenPnL(Security security, MarketDataType type, decimal price)
		{
			if (security == null)
				throw new ArgumentNullException("security");

			if (!this.CalculateOpenedPnL)
				return false;

			return this.UpdateUnrealizedPnL();
		}

		public bool Process(Order order)
		{
			if (order == null)
				throw new ArgumentNullException("order");

			return false;
		}

		/// <summary>
		/// Обработать сделку.
		/// </summary>
		/// <param name="trade"></param>
		/// <returns></returns>
		public bool Process(MyTrade trade)
		{
			if (trade == null)
				throw new ArgumentNullException("trade");

			// Update must have been called before this, both to initialize the position and to
			// create the trade queues used below.
			if (!this.IsPositionInitialized)
				throw new InvalidOperationException("Позиция должна быть проинициализирована.");

			//Если предыдущие состояния позиции не синхронизированы (например для случаев подключения к существующей позиции), то пофиг - просто считаем очередь.
			this.tradesQueue.Add(trade);

			var isChanged = false;

			//В случае если за расчет объема отвечает серверная часть - не реагируем.
			if (this.CalculateVolume)
			{
				// Counts as a change even when the queue volume equals the current volume. The
				// position opened before the trades (OpenVolume) stays in the volume.
				isChanged = true;
				this.Volume = this.Position.OpenVolume + this.tradesQueue.Volume;
			}

			if (this.CalculateAveragePrice)
				isChanged |= this.UpdateAveragePriceFromTrades(true);

			if (this.CalculateOpenedPnL)
				isChanged |= this.UpdateUnrealizedPnL();

			if (this.CalculateClosedPnL)
			{
				isChanged = true;
				// The closed PnL queue returns the realized amount for this trade, which is scaled
				// by GetTickCost into money. With a cost of 0 (zero tick size) nothing is added.
				this.Position.RealizedPnL += this.pnlTradesQueue.Add(trade) * this.GetTickCost();
			}

			return isChanged;
		}

		/// <summary>
		/// Обновить значение средней цены на основе трейдов.
		/// </summary>
		public void SetAveragePrice(decimal avgPrice)
		{
			// Only allowed when the average price is computed here from trades.
			if (!this.CalculateAveragePrice)
				throw new NotSupportedException("Невозможно под данные позиции.");

			LoggerHelper.LogInfo(this.logger, "DataFeedsContext::SetAveragePrice", this.Position.Security.SecurityId, this.Position.Portfolio.AccountID, avgPrice);

			decimal volume;
			decimal lastTradePrice;
			{
				// Takes the queue's current volume and last price before the balancing trade below
				// is added.
				var tradeQueuePosition = this.tradesQueue.GetPosition(); // Вернуть позицию очереди трейдов.
				volume = tradeQueuePosition.Volume;
				lastTradePrice = tradeQueuePosition.Price;
			}

			// The gap between the reported volume and the volume known from trades and open
			// volume. Example: Volume 10, OpenVolume 2, queue volume 5 gives a balancing trade of
			// 3 at the last trade price.
			var volumeForChange = this.Volume - this.Position.OpenVolume - volume;
			if (volumeForChange != 0)
				this.tradesQueue.AddTrade(lastTradePrice, volumeForChange);

			//На сервере данных может вернуться объем, несоответствующий реальному объему по позиции.
			//Это ошибки на сервере данных, но в случае подключения к существующей позиции в течении торгового дня возможно 
			//неправильное вычисление цены, в случае если объем не соответствует реальному объему позиции.
			//Для защиты от таких случаев - добавляем "закупку" или "продажу" необходимого объема с последней ценой.
			if (Volume != 0)
			{
				//Сначала "изнулим" позицию с широкими границами.
				tradesQueue.AddTrade(avgPrice, -1 * Volume);
				//Теперь установим фиксированную позицию по заданной цене.
				tradesQueue.AddTrade(avgPrice, Volume);
			}

			// Passes true, so the price is computed over all trades with no fallback to part of
			// the trades.
			this.UpdateAveragePriceFromTrades(true);
		}

		#endregion

		private void UpdateOpenVolume(decimal? openVolume, ref bool isChanged)
		{
			if (openVolume != null && this.Position.OpenVolume != openVolume)
			{
				isChanged = true;
				this.Position.OpenVolume = openVolume.GetValueOrDefault();
			}

			// The first call sets up the queues; later calls leave them as they are.
			if (this.tradesQueue == null)
				this.tradesQueue = new PositionTradesQueue(this.logger, this.Position);

			if (this.pnlTradesQueue == null)
				this.pnlTradesQueue = new PnLTradesQueue(this.Position.OpenVolume);
		}

		private void UpdateVolume(decimal? volume, ref bool isChanged)
		{
			//volume < 0 = short position
			if (!this.CalculateVolume && volume != null && this.Volume != volume)
			{
				isChanged = true;
				this.Volume = volume.GetValueOrDefault();
			}
			// A computed volume includes the open volume, as in Process.
			else if (this.CalculateVolume && this.Volume != this.Position.OpenVolume + this.tradesQueue.Volume)
			{
				isChanged = true;
				this.Volume = this.Position.OpenVolume + this.tradesQueue.Volume;
			}
		}

		private void UpdateAveragePrice(decimal? averagePrice, ref bool isChanged)
		{
			if (!this.CalculateAveragePrice)
			{
				//В течении работы торговой сессии средняя цена приходит несколько раз.
				//И надеемся что она корректнее чем посчитанная, т.к. мы не знаем всех тонкостей и нюансов
				//расчетов. В тоже время в случае подключения к инструменту, значения трейдов будут некорректны
				//а для пересчета, трейды должны быть также очищены и пересчитаны.
				if (averagePrice != null)
					isChanged |= this.SetAveragePriceValue(averagePrice.GetValueOrDefault(), ReceivedFromServer);
			}
			else if (isChanged)
			{
				//Считаем только в случае изменения объема внешней позиции.
				isChanged |= this.UpdateAveragePriceFromTrades(true);
			}
		}

		private void UpdatePnL(decimal? openedPnL, decimal? closedPnL, ref bool isChanged)
		{
			//Unrealised PnL
			//Если за подсчет OpenPnl по позиции отвечает сервер или внешний модуль, считаем что надо просто обновить значение и всё.
			if (!this.CalculateOpenedPnL && openedPnL != null && this.Position.UnrealizedPnL != openedPnL)
			{
				isChanged = true;
				this.Position.UnrealizedPnL = openedPnL.GetValueOrDefault();
			}

			//Realised PnL
			//Если за подсчет ClosedPnl по позиции отвечает сервер, считаем что надо просто обновить значение и всё.
			if (!this.CalculateClosedPnL && closedPnL != null && this.Position.RealizedPnL != closedPnL)
			{
				isChanged = true;
				this.Position.RealizedPnL = closedPnL.GetValueOrDefault();
			}
			// A new manager counts the realized PnL again from every fill it is fed, so it starts
			// from zero rather than from what an earlier manager left on the same position.
			else if (this.CalculateClosedPnL && !this.IsPositionInitialized)
				this.Position.RealizedPnL = 0;
		}

		private void UpdateCommission(decimal? commission, ref bool isChanged)
		{
			if (commission != null && this.Position.Commission != commission)
			{
				isChanged = true;
				this.Position.Commission = commission.GetValueOrDefault();
			}
		}

		/// <summary>
		/// Обновить попутный PnL по позиции.
		/// </summary>
		/// <returns></returns>
		private bool UpdateUnrealizedPnL()
		{
			var security = this.Position.Security;

			// A missing bid or ask (zero) leaves the open PnL unchanged and reports no change.
			if (security.BestBidPrice == 0 || security.BestAskPrice == 0)
				return false;

			decimal unrealisedPnL;

			if (this.AveragePrice != 0)
			{
				var volume = Volume;

				var absVolume = Math.Abs(volume);
				// A long position is valued at the bid and a short one at the ask, which is the
				// price it could be closed at now.
				var priceForProfit = volume > 0 ? security.BestBidPrice : security.BestAskPrice;

				// Example: long 10 at average 100 with bid 102 gives (102 - 100) * 10 = 20 before
				// tick scaling; short 10 at 100 with ask 98 gives (100 - 98) * 10 = 20.
				unrealisedPnL = volume > 0
					? (priceForProfit - this.Position.AveragePrice) * absVolume
					: (this.Position.AveragePrice - priceForProfit) * absVolume;

				var tickCost = this.GetTickCost();

				LoggerHelper.LogDebug(this.logger, "DataFeedsContext::UpdateOpenPnL", security.SecurityId, security.BestBidPrice, security.BestAskPrice, priceForProfit, volume, unrealisedPnL, tickCost, security.PriceMultiplier);

				unrealisedPnL *= tickCost;
			}
			else
				unrealisedPnL = 0;

            if (this.Position.UnrealizedPnL == unrealisedPnL)
                return false;

			this.Position.UnrealizedPnL = unrealisedPnL;

            return true;
		}

		/// <summary>
		/// Определить текущее значение цены тика (стоимость одного тика) по инструменту.
		/// </summary>
		/// <returns></returns>
		private decimal GetTickCost()
		{
			var security = this.Position.Security;

			// A zero tick size gives a cost of 0 and avoids dividing by zero, which makes every
			// PnL scaled by it 0.
			if (security.TickSize == 0)
				return 0;

			switch (security.Type)
			{
				case SecType.Bitcoin:
				case SecType.CryptoFutures:
					return 1;
				default:
					// Money per one unit of price change. Example: lot size 1, tick cost 10 and
					// tick size 0.5 give 1 * 10 / 0.5 = 20.
					return security.LotSize * security.TickCost / security.TickSize;
			}
		}

		/// <summary>
		/// Обновить значение средней цены исходя из очереди трейдов.
		/// </summary>
		/// <returns></returns>
		private bool UpdateAveragePriceFromTrades(bool needUpdate)
		{
			// A flat position always gets a zero price marked as computed from all trades, without
			// asking the queue.
			if (this.Volume == 0)
				return this.SetAveragePriceValue(0, CalculatedByAllTrades);

			decimal avg;
			var type = this.GetAveragePriceValueType(true, out avg); 
			//Если вся позиция набралась из трейдов, исключаем предшествующий трейд (неполный). Если нельзя получить среднюю цену исключая предшествующий трейд (что бывает когда не хватает части позиции,
			//то берем цену по всем трейдам (хоть просаживается объем средней цены).
			if (!needUpdate)
			{
				if (type == NotCalculated)
					type = this.GetAveragePriceValueType(false, out avg);
			}

			switch (type)
			{
				case NotCalculated:
					return this.SetAveragePriceValue(0, type);

				case CalculatedByAllTrades: // Рассчитана по всем трейдам из которых состоит позиция.
				case CalculatedByPartTrades: // Рассчитана для части трейдов, из частично закрытой позиции (Tips: частично закрытые позиции сложно анализировать).
					return this.SetAveragePriceValue(avg, type);

				default:
					throw new ArgumentOutOfRangeException("type", type, null);
			}
		}

		private PositionAveragePriceValueTypes GetAveragePriceValueType(bool checkAllTrades, out decimal avg)
		{
			var type = this.tradesQueue.CalculateAveragePrice(this.Volume, checkAllTrades, out avg)
				? (checkAllTrades
					? CalculatedByAllTrades
					: CalculatedByPartTrades)
				: NotCalculated;

			LoggerHelper.LogInfo(this.logger, "DataFeedsContext::aso", this.Position.Security.SecurityId, this.Position.Portfolio.AccountID, checkAllTrades, type, avg);

			return type;
		}

		private bool SetAveragePriceValue(decimal avgPrice, PositionAveragePriceValueTypes type)
		{
			// Reports a change only when the price or its type differs, so both values are stored
			// together.
			if (this.AveragePrice == avgPrice && this.AveragePriceValueType == type)
				return false;

			this.AveragePrice = avgPrice;
			this.AveragePriceValueType = type;

			return true;
		}
	}
}
