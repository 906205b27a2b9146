namespace OBVENO.DataFeedsCore
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using OBVENO.DataFeedsCore.Properties;

	using Newtonsoft.Json;
	using Utils.Common;
	using Utils.Common.Collections;
	using Utils.Common.Collections.Synchronized;
	using Utils.Common.Logging;
	using Utils.Common.Network;

	using DictionaryExtension = Utils.Common.Collections.DictionaryExtensions;
	using SyncCollectionExtension = Utils.Common.Collections.Synchronized.SyncCollectionExtensions;

	public abstract class BaseConnector<TMessage, TPortfolioKey, TSecurityKey>
		: BaseLoggerSource, IDataFeedConnector
		where TMessage : class
	{
		private readonly ReconnectionTimer reconnectionTimer;
		private readonly IdGenerator idGenerator;
		private readonly bool allowDisconnectOnConnecting;
		private readonly SyncDictionary<TPortfolioKey, Portfolio> portfolios = new SyncDictionary<TPortfolioKey, Portfolio>();
		private readonly Dictionary<TSecurityKey, Security> securities = new Dictionary<TSecurityKey, Security>();
		private readonly Dictionary<Tuple<TPortfolioKey, TSecurityKey>, Position> positions = new Dictionary<Tuple<TPortfolioKey, TSecurityKey>, Position>();
		private readonly Dictionary<long, Order> orders = new Dictionary<long, Order>();
		private readonly Dictionary<string, MyTrade> myTrades = new Dictionary<string, MyTrade>();
		private readonly SyncHashSet<TSecurityKey> requestedSecurities = new SyncHashSet<TSecurityKey>();
		private readonly Dictionary<TSecurityKey, List<TMessage>> securityMessages = new Dictionary<TSecurityKey, List<TMessage>>();
		private readonly Dictionary<TPortfolioKey, List<TMessage>> portfolioMessages = new Dictionary<TPortfolioKey, List<TMessage>>();
		private readonly Dictionary<string, List<TMessage>> orderMessages = new Dictionary<string, List<TMessage>>();
		private readonly SyncHashSet<Order> registeringOrders = new SyncHashSet<Order>();
		private readonly SubscriptionCounter<Security> subscriptions = new SubscriptionCounter<Security>();
		private readonly SyncDictionary<Security, SecurityFilter> pendingFilters = new SyncDictionary<Security, SecurityFilter>();
		private readonly Dictionary<Security, SecurityFilter> securityFilters = new Dictionary<Security, SecurityFilter>();
		private readonly TradeTimeStamper tradeTimeStamper = new TradeTimeStamper();
		private readonly Dictionary<long, Order> modifiedOrders = new Dictionary<long, Order>();

		private IMessageQueue<TMessage> messageQueue;

		private bool isConnecting;
		private bool isDisconnecting;

		private bool marketDataStreamEnabled;

		private IEntityFactory factory;
		private string dataPath;
		private bool isConnected;
		private bool reconnectOnFirstConnect;
		private bool serverMode;

		protected BaseConnector(long initialId, bool allowDisconnectOnConnecting)
		{
			this.allowDisconnectOnConnecting = allowDisconnectOnConnecting;

			this.idGenerator = new IdGenerator(initialId);
			this.reconnectionTimer = new ReconnectionTimer(this, () => this.IsConnected, this.OnConnect);

			this.Factory = new EntityFactory();
			this.MessageQueue = new SimpleMessageQueue<TMessage>();
			this.MarketDataStreamEnabled = true;
			this.ServerMode = false;
			this.ReconnectOnFirstConnect = false;
		}

		/// <summary>
		/// Поддерживаются ли серверные OCO-заявки
		/// </summary>
		public abstract bool IsSupportedServerOCO { get; }

		/// <summary>
		/// Поддерживаются ли стоп-заявки
		/// </summary>
		public abstract bool IsSupportedStopOrders { get; }

		/// <summary>
		/// Поддерживаются ли торговые функции
		/// </summary>
		public abstract bool IsSupportedTradingFunctions { get; }

		/// <summary>
		/// Поддерживается ли российский рынок
		/// </summary>
		public abstract bool IsSupportedRussianMarket { get; }

		/// <summary>
		/// Поддерживаются ли американские фьючерсы
		/// </summary>
		public abstract bool IsSupportedAmericanFutures { get; }

		/// <summary>
		/// Поддерживаются ли американские акции
		/// </summary>
		public abstract bool IsSupportedAmericanStocks { get; }

		/// <summary>
		/// Генератор уникальных идентификаторов
		/// </summary>
		protected IIdGenerator IdGenerator
		{
			get { return this.idGenerator; }
		}

		/// <summary>
		/// Включен ли стрим рыночных данных вторых и выше уровней
		/// </summary>
		public bool MarketDataStreamEnabled
		{
			get { return this.marketDataStreamEnabled; }
			set { this.marketDataStreamEnabled = value; }
		}

		/// <summary>
		/// Фабрика сущностей
		/// </summary>
		public IEntityFactory Factory
		{
			get { return this.factory; }
			set { this.factory = value; }
		}

		/// <summary>
		/// Папка данных Провайдера
		/// </summary>
		public string DataPath
		{
			get { return this.dataPath; }
			set { this.dataPath = value; }
		}

		/// <summary>
		/// Очередь обработки входящих соединений
		/// </summary>
		public IMessageQueue<TMessage> MessageQueue
		{
			get { return this.messageQueue; }
			set
			{
				// Reassigning the same queue is a no-op, so its heartbeat handler is not attached
				// twice.
				if (this.messageQueue == value)
					return;

				if (this.messageQueue != null)
				{
					// The old queue's logger parent is cleared only if it points to this
					// connector, so a parent set by someone else is kept.
					if (this.messageQueue.ParentLoggerSource == this)
						this.messageQueue.ParentLoggerSource = null;

					this.messageQueue.Heartbeat -= this.OnSendHeartbeat;
				}

				this.messageQueue = value;

				if (this.messageQueue == null)
					return;

				// The heartbeat is attached before the parent is set. A null queue leaves no
				// heartbeat, and HeartbeatTimeout, Connect and Enqueue will then fail on it.
				this.messageQueue.Heartbeat += this.OnSendHeartbeat;
				if (this.messageQueue.ParentLoggerSource == null)
					this.messageQueue.ParentLoggerSource = this;
			}
		}

		/// <summary>
		/// Список доступных инструментов
		/// </summary>
		public IEnumerable<Security> Securities
		{
			// Snapshot arrays, so callers can enumerate them while queue processing adds entries.
			get { return this.securities.Values.ToArray(); }
		}

		/// <summary>
		/// Список доступных портфелей
		/// </summary>
		public IEnumerable<Portfolio> Portfolios
		{
			// Portfolios is the synchronized dictionary and is copied under its lock. The other
			// collections are copied without a lock.
			get { return this.portfolios.Sync(e => e.Values.ToArray()); }
		}

		/// <summary>
		/// Список доступных своих сделок
		/// </summary>
		public IEnumerable<MyTrade> MyTrades
		{
			get { return this.myTrades.Values.ToArray(); }
		}

		/// <summary>
		/// Список доступных ордер
		/// </summary>
		public IEnumerable<Order> Orders
		{
			get { return this.orders.Values.ToArray(); }
		}

		/// <summary>
		/// Список доступных позиций
		/// </summary>
		public IEnumerable<Position> Positions
		{
			get { return this.positions.Values.ToArray(); }
		}

		/// <summary>
		/// Соединен ли подключени
		/// </summary>
		public bool IsConnected
		{
			get { return this.isConnected; }
			protected set { this.isConnected = value; }
		}

		/// <summary>
		/// Процесс подключения
		/// </summary>
		public bool IsConnecting
		{
			get { return this.isConnecting; }
		}

		/// <summary>
		/// Процесс отключения
		/// </summary>
		public bool IsDisconnecting
		{
			get { return this.isDisconnecting; }
		}

		/// <summary>
		/// Таймер реконнекта
		/// </summary>
		public ReconnectionTimer ReconnectionTimer
		{
			get { return this.reconnectionTimer; }
		}

		/// <summary>
		/// Пытаться ли делать реконнект, если первое подключенеи было неудачным
		/// </summary>
		public bool ReconnectOnFirstConnect
		{
			get { return this.reconnectOnFirstConnect; }
			set { this.reconnectOnFirstConnect = value; }
		}

		/// <summary>
		/// Включен ли серверный режим. На стороне сервера заявка считается зарегистрована,
		/// только когда получен EXT_ID. На стороне клиента заявка высылается без EXT_ID,
		/// а присвоенный сервером EXT_ID возвращается в регистрационном отчете.
		/// </summary>
		public bool ServerMode
		{
			get { return this.serverMode; }
			set { this.serverMode = value; }
		}

		/// <summary>
		/// Время, в течение которого соединение считается активным
		/// (если к этому моменту не было отправлено хотя-бы одного сообщения)
		/// </summary>
		public TimeSpan HeartbeatTimeout
		{
			// Forwards to the current queue, so it must be set again after MessageQueue is
			// replaced.
			get { return this.MessageQueue.HeartbeatTimeout; }
			set { this.MessageQueue.HeartbeatTimeout = value; }
		}

		/// <summary>
		/// Возникает при подключении
		/// </summary>
		public event Action Connected;

		/// <summary>
		/// Возникает при отключении
		/// </summary>
		public event Action Disconnected;

		/// <summary>
		/// Возникает при получении от сервера новых своих сделок
		/// </summary>
		public event Action<IEnumerable<MyTrade>> NewMyTrades;

		/// <summary>
		/// Возникает при получении от сервера новых заявок
		/// </summary>
		public event Action<IEnumerable<Order>> NewOrders;

		/// <summary>
		/// Возникает при получении от сервера новых позиций
		/// </summary>
		public event Action<IEnumerable<Position>> NewPositions;

		/// <summary>
		/// Возникает при получении от сервера новых портфелей
		/// </summary>
		public event Action<IEnumerable<Portfolio>> NewPortfolios;

		/// <summary>
		/// Возникает при получении от сервера новых инструментов
		/// </summary>
		public event Action<IEnumerable<Security>> NewSecurities;

		/// <summary>
		/// Возникает при получении от сервера информации об изменении состояния заявки
		/// </summary>
		public event Action<Order> OrderChanged;

		/// <summary>
		/// Возникает при неуспешной регистрации заявки
		/// </summary>
		/// <remarks>
		/// Первый параметр содержит описание ошибки, второй - объект заявки.
		/// </remarks>
		public event Action<string, Order> OrdersRegisterFailed;

		/// <summary>
		/// Возникает при неуспешной отмене
		/// </summary>
		/// <remarks>
		/// Первый параметр содержит описание ошибки, второй - объект заявки.
		/// </remarks>
		public event Action<string, Order> OrdersCancelFailed;

		/// <summary>
		/// Возникает при изменении действующих портфелелей
		/// </summary>
		public event Action<IEnumerable<Portfolio>> PortfoliosChanged;

		/// <summary>
		/// Возникает при изменении одной из активных позиции
		/// </summary>
		public event Action<IEnumerable<Position>> PositionsChanged;

		/// <summary>
		/// Возникает при обновлении (best_bid, best_ask)
		/// </summary>
		public event Action<MarketDepth> BestBidAskUpdates;

		/// <summary>
		/// Возникает при обновлении стакана
		/// </summary>
		public event Action<IEnumerable<MarketDepth>> MarketDepthsUpdate;

		/// <summary>
		/// Возникает при совершении сделки
		/// </summary>
		public event Action<IEnumerable<Trade>> NewTrades;

		/// <summary>
		/// Возникает при наличии ошибки (ошибки бирж, сети и т.д.)
		/// </summary>
		public event Action<Exception> Error;

		/// <summary>
		/// Возникает на событие получения ответа на фильтр инструментов
		/// </summary>
		/// <remarks>
		/// Второй параметр - объект ошибки, третий информация о торговых инструментах, входящих в фильтр.
		/// </remarks>
		public event Action<SecurityFilter, Exception, IEnumerable<Security>> SearchSecuritiesResult;

		/// <summary>
		/// Возникает на событие получения ответа на регистрацию торгового инструмента
		/// </summary>
		/// <remarks>
		/// Второй параметр - объект ошибки.
		/// </remarks>
		public event Action<Security, Exception> RegisterSecurityResult;

		/// <summary>
		/// Возникает при получении новостной информации
		/// </summary>
		public event Action<News> NewNews;

		/// <summary>
		/// Возникает при изменении состояния торгового инструмента
		/// </summary>
		public event Action<Security> SecurityChanged;

		/// <summary>
		/// Возникает при получении ответа на запрос о подписке на получении рыночной информации
		/// </summary>
		public event Action<IEnumerable<Security>, Exception> SubscribeMarketDataResult;

		/// <summary>
		/// Возникает при получении ответа на запрос об отмене подписки на получении рыночной информации
		/// </summary>
		public event Action<IEnumerable<Security>, Exception> UnsubscribeMarketDataResult;

		/// <summary>
		/// Соединиться (подключиться)
		/// </summary>
		public void Connect()
		{
			LoggerHelper.LogInfo(this, Resources.Log_FeedConnecting);

			try
			{
				// IsConnecting is raised before OnConnect, so a Disconnect issued during the
				// attempt can pass the guard in Disconnect when allowDisconnectOnConnecting is
				// set.
				this.isConnecting = true;
				this.isDisconnecting = false;
				// Reset on every connect, so tick time stamps from a previous session do not carry
				// over.
				this.tradeTimeStamper.Reset();
				this.OnConnect();
			}
			catch (Exception ex)
			{
				// Connection failures are logged and raised through Error, never thrown to the
				// caller.
				LoggerHelper.LogError(this, Resources.Log_FeedConnectingFailed, ex);
				this.RaiseError(ex);
			}
		}

		/// <summary>
		/// Обрабатывает подключение
		/// </summary>
		protected virtual void OnConnect()
		{
			// The queue starts delivering messages to OnProcess. Derived connectors that override
			// this should call it, or nothing is processed.
			this.MessageQueue.Start(this, this.OnProcess);
		}

		/// <summary>
		/// Обрабатывает подключение
		/// </summary>
		protected void OnConnected()
		{
			// Connection is done, so any reconnection retries stop.
			this.isConnecting = false;
			this.reconnectionTimer.Stop();

			// Subscriptions are restored only on a transition from disconnected. RaiseConnected
			// sets IsConnected, so this call must come before it.
			if (!this.IsConnected)
				this.OnSubscribeMarketData();

			this.RaiseConnected();
		}

		/// <summary>
		/// Отсоединиться (отключиться)
		/// </summary>
		public void Disconnect()
		{
			LoggerHelper.LogInfo(this, Resources.Log_FeedDisconnecting);

			this.reconnectionTimer.Stop();

			// A disconnect proceeds when connected, or while still connecting if the constructor
			// allowed that. Otherwise it only stops the reconnection timer.
			if (!this.IsConnected && (!this.allowDisconnectOnConnecting || !this.isConnecting))
				return;

			try
			{
				// Marks the disconnect as user-requested, so OnDisconnected will not start a
				// reconnect on the ReconnectOnFirstConnect rule.
				this.isDisconnecting = true;
				this.OnDisconnect();
			}
			catch (Exception ex)
			{
				LoggerHelper.LogError(this, Resources.Log_FeedDisconnectingFailed, ex);
				this.RaiseError(ex);
			}
		}

		/// <summary>
		/// Обрабатывает отключение
		/// </summary>
		protected abstract void OnDisconnect();

		/// <summary>
		/// Обрабатывает отключение
		/// </summary>
		/// <param name="reconnect">Связано со стартом реконнекта или нет</param>
		protected void OnDisconnected(bool reconnect)
		{
			// Reconnect when the caller asks for it, when a connection drops that the user did not
			// close and ReconnectOnFirstConnect is set, or when a reconnect cycle is already
			// running.
			if (reconnect || (!this.isDisconnecting && this.ReconnectOnFirstConnect) || this.reconnectionTimer.IsReconnecting)
				this.reconnectionTimer.Start();

			// Pending searches from a resubscription cannot finish after a disconnect, so they are
			// dropped. Otherwise a later connect would wait on entries that never get a reply.
			this.pendingFilters.Clear();

			this.isDisconnecting = false;
			this.isConnecting = false;

			// The queue stops before Disconnected fires, so handlers run with no more incoming
			// messages.
			this.MessageQueue.Stop(this);
			this.RaiseDisconnected();
		}

		/// <summary>
		/// Проверить, состоялось ли соединение
		/// </summary>
		/// <param name="methodName">Имя метода, который нуждается в проверке соединения</param>
		private void CheckConnection(string methodName)
		{
			// Throws InvalidOperationException when not connected. The public callers catch it and
			// report it through their result or error events instead of throwing.
			if (this.IsConnected)
				return;

			var message = methodName + Resources.Log_ThereIsNoConnection;

			LoggerHelper.LogError(this, message);
			throw new InvalidOperationException(message);
		}

		/// <summary>
		/// Обработать входное сообщение
		/// </summary>
		/// <param name="message">Входное сообщение</param>
		protected abstract void OnProcess(TMessage message);

		/// <summary>
		/// Поставить сообщение в очередь
		/// </summary>
		/// <param name="message">Сообщение</param>
		protected void Enqueue(TMessage message)
		{
			// A null message is refused because null marks a replay inside Process.
			if (message == null)
				throw new ArgumentNullException("message");

			this.MessageQueue.Enqueue(this, message);
		}

		/// <summary>
		/// Обрабатывает отправку heartbeat-сообщения
		/// </summary>
		protected virtual void OnSendHeartbeat()
		{
		}

		/// <summary>
		/// Обрабатывает инфу по инструменту
		/// </summary>
		/// <param name="securityId">Код инструмента</param>
		/// <param name="message">Входное сообщение</param>
		/// <param name="action">Процедура обратного вызова</param>
		private void Process(TSecurityKey securityId, TMessage message, Action<Security> action)
		{
			// A lookup miss on a live message sends at most one search per security key. The
			// HashSet Add returns false for a key already requested, so later messages for the
			// same key are only parked.
			var security = this.securities.TryGetValue(securityId);

			if (security == null)
			{
				// если в очередь добавлено новое сообщение и что-то не найдено, то 
				// отправляем апрос на поиск этого элемента
				if (message != null && this.requestedSecurities.Add(securityId))
					this.OnSearchSecurities(securityId);
			}

			// если что-то нашли, то обрабатываем
			if (security != null)
			{
				action(security);
				return;
			}

			// в очередь добавляются только новые сообщения, во всем остальных
			// вызовах входной параметр равен NULL и добавления в очередь не должно быть
			if (message == null) 
				return;
			
			// Messages wait here until ProcessSecurity creates the security, and RaiseSecurity
			// then feeds them back through OnProcess in arrival order.
			this.securityMessages
				.GetOrAdd(securityId, e => new List<TMessage>())
				.Add(message);
		}

		/// <summary>
		/// Обрабатывает инфу по портфелю
		/// </summary>
		/// <param name="id">Код портфеля</param>
		/// <param name="securityId">Код инструмента</param>
		/// <param name="message">Входное сообщение</param>
		/// <param name="action">Процедура обратного вызова</param>
		private void Process(TPortfolioKey id, TSecurityKey securityId, TMessage message, Action<Portfolio, Security> action)
		{
			var security = this.securities.TryGetValue(securityId);
			
			if (security == null)
			{
				// если в очередь добавлено новое сообщение и что-то не найдено, то 
				// отправляем апрос на поиск этого элемента
				if (message != null && this.requestedSecurities.Add(securityId))
					this.OnSearchSecurities(securityId);
			}

			// если что-то нашли, то обрабатываем
			if (security != null)
			{
				var portfolio = this.portfolios.TryGetValue(id);

				// The security is known but the portfolio is not, so the message waits under the
				// portfolio key. ProcessPortfolio replays it when that portfolio is first created.
				if (portfolio == null)
				{
					// если не нашли портфель, то добавляем к сообщению
					if (message != null)
					{
						this.portfolioMessages
							.GetOrAdd(id, e => new List<TMessage>())
							.Add(message);
					}
				}
				else
				{
					action(portfolio, security);
				}
			}
			// в очередь добавляются только новые сообщения, во всем остальных
			// вызовах входной параметр равен NULL и добавления в очередь не должно быть
			else if (message != null)
			{
				this.securityMessages
					.GetOrAdd(securityId, e => new List<TMessage>())
					.Add(message);
			}
		}

		/// <summary>
		/// Получить инструмент по его коду
		/// </summary>
		/// <param name="securityId">Код инструмента</param>
		/// <returns></returns>
		protected Security GetSecurity(TSecurityKey securityId)
		{
			return this.securities.TryGetValue(securityId);
		}

		/// <summary>
		/// Обработать информацию о портфеле
		/// </summary>
		/// <typeparam name="T">Тип значения, влияющего на обновление информации о портфеле</typeparam>
		/// <param name="id">Код портфеля</param>
		/// <param name="accountId">Код счета </param>
		/// <param name="message">Сообщение </param>
		/// <param name="update">Процедура обратного вызова </param>
		protected void ProcessPortfolio<T>(TPortfolioKey id, string accountId, T message, Action<T, Portfolio> update)
		{
			var isNew = false;

			// The GetOrAdd delegate runs only when the key is absent, so isNew is true exactly
			// once per portfolio key.
			var portfolio = this.portfolios
				.GetOrAdd(id, e =>
				{
					isNew = true;
					return this.Factory.GetOrCreatePortfolio(accountId, c => new Portfolio { AccountID = accountId });
				});

			// The update runs before the event, so NewPortfolios subscribers see a filled-in
			// portfolio.
			update(message, portfolio);
			this.RaisePortfolio(portfolio, isNew);

			if (!isNew)
				return;

			// Messages parked because this portfolio was unknown are replayed only on creation. On
			// later updates the list is empty anyway.
			var messages = this.portfolioMessages.TryGetAndRemove(id);

			if (messages == null)
				return;

			LoggerHelper.LogInfo(this, Resources.Log_PortfolioApproved, messages.Count, accountId);

			foreach (var item in messages)
				this.OnProcess(item);
		}

		/// <summary>
		/// Обработать информацию о портфеле
		/// </summary>
		/// <typeparam name="T">Тип значения, влияющего на обновление информации о портфеле</typeparam>
		/// <param name="id">Код портфеля</param>
		/// <param name="message">Сообщение </param>
		/// <param name="update">Процедура обратного вызова </param>
		/// <param name="throwIfNotFound">Генерировать ошибку, если не найден, или нет</param>
		protected void ProcessPortfolio<T>(TPortfolioKey id, T message, Action<T, Portfolio> update, bool throwIfNotFound = false)
		{
			var portfolio = this.portfolios.TryGetValue(id);

			if (portfolio == null)
			{
				// By default an update for an unknown portfolio is silently dropped. Only callers
				// passing throwIfNotFound get an exception.
				if (throwIfNotFound)
					throw new InvalidOperationException(string.Format(Resources.Log_PortfolioNotFoundById, id));
				return;
			}

			update(message, portfolio);
			this.RaisePortfolio(portfolio, false);
		}

		/// <summary>
		/// Обработать информацию о позиции
		/// </summary>
		/// <typeparam name="T">Тип значения, влияющего на обновление информации о позициях</typeparam>
		/// <param name="accountId">Код портфеля </param>
		/// <param name="securityId">Код инструмента </param>
		/// <param name="message">Сообщение </param>
		/// <param name="update">Процедура обратного вызова </param>
		protected void ProcessPosition<T>(TPortfolioKey accountId, TSecurityKey securityId, T message, Action<T, Position> update)
			where T : TMessage
		{
			this.Process(accountId, securityId, message, (portfolio, security) =>
			{
				var isNew = false;

				// One position per (portfolio key, security key) pair. The Tuple key compares by
				// value, so repeated messages reach the same Position.
				var position = this.positions
					.GetOrAdd(new Tuple<TPortfolioKey, TSecurityKey>(accountId, securityId), e =>
					{
						isNew = true;
						return this.Factory.GetOrCreatePosition(portfolio, security, (c, d) => new Position { Portfolio = c, Security = security });
					});

				update(message, position);
				this.RaisePosition(position, isNew);
			});
		}

		/// <summary>
		/// Обработать информацию о позиции
		/// </summary>
		/// <typeparam name="T">Тип значения, влияющего на обновление информации о позициях</typeparam>
		/// <param name="accountId">Код портфеля </param>
		/// <param name="securityId">Код инструмента </param>
		/// <param name="message">Сообщение </param>
		/// <param name="update">Процедура обратного вызова </param>
		protected void ProcessPosition<T>(TPortfolioKey accountId, TSecurityKey securityId, T message, Func<T, bool, Position, bool?> update)
			where T : TMessage
		{
			this.Process(accountId, securityId, message, (portfolio, security) =>
			{
				var isNew = false;

				var position = this.positions
					.GetOrAdd(new Tuple<TPortfolioKey, TSecurityKey>(accountId, securityId), e =>
					{
						isNew = true;
						return this.Factory.GetOrCreatePosition(portfolio, security, (c, d) => new Position { Portfolio = c, Security = security });
					});

				// The callback chooses the event: null raises nothing, true gives NewPositions,
				// false gives PositionsChanged.
				var raise = update(message, isNew, position);

				if (raise != null)
					this.RaisePosition(position, raise.Value);
			});
		}

		/// <summary>
		/// Обработать информацию об инструменте
		/// </summary>
		/// <typeparam name="T">Тип значения, влияющего на обновление информации об инструментах</typeparam>
		/// <param name="id">Код инструмента</param>
		/// <param name="securityId">defines name of the security</param>
		/// <param name="message">Сообщение </param>
		/// <param name="update">Процедура обратного вызова </param>
		protected void ProcessSecurity<T>(TSecurityKey id, string securityId, T message, Action<T, bool, Security> update)
		{
			var isNew = false;

			// The security is created by the factory only on the first message for this key. The
			// securityId string is used only for that creation.
			var security = this.securities
				.GetOrAdd(id, e =>
				{
					isNew = true;
					return this.Factory.GetOrCreateSecurity(securityId, c => new Security { SecurityId = c });
				});

			update(message, isNew, security);
			// The event and the replay of parked messages happen only after the update, so
			// replayed order, position and trade messages see a fully filled security.
			this.RaiseSecurity(id, security, isNew);
		}

		/// <summary>
		/// Обработать информацию об инструменте
		/// </summary>
		/// <param name="id">Код инструмента</param>
		/// <param name="action">Процедура обратного вызова</param>
		protected void ProcessSecurity(TSecurityKey id, Action<Security> action)
		{
			var security = this.securities.TryGetValue(id);

			if (security != null)
				action(security);
		}

		/// <summary>
		/// Обработать информацию о первых уровнях рыночных данных (best_bid, best_ask)
		/// </summary>
		/// <param name="securityId">Код инструмета</param>
		/// <param name="type">Тип информации</param>
		/// <param name="price">Цена</param>
		/// <param name="volume">Объем</param>
		/// <param name="ecn">Код биржи</param>
		protected void ProcessBestBidAsk(TSecurityKey securityId, MarketDataType type, decimal price, decimal volume, string ecn = "")
		{
			this.ProcessBestBidAsk(securityId, DateTime.Now, type, price, volume, ecn);
		}

		/// <summary>
		/// Обработать информацию о первых уровнях рыночных данных (best_bid, best_ask)
		/// </summary>
		/// <param name="securityId">Код инструмета</param>
		/// <param name="time">Время</param>
		/// <param name="type">Тип информации</param>
		/// <param name="price">Цена</param>
		/// <param name="volume">Объем</param>
		/// <param name="ecn">Код биржи</param>
		protected void ProcessBestBidAsk(TSecurityKey securityId, DateTime time, MarketDataType type, decimal price, decimal volume, string ecn = "")
		{
			var security = this.securities.TryGetValue(securityId);

			if (security == null)
				return;

			this.ProcessBestBidAsk(security, time, type, price, volume, ecn);
		}

		/// <summary>
		/// Обработать информацию о первых уровнях рыночных данных (best_bid, best_ask)
		/// </summary>
		/// <param name="security">Код инструмета</param>
		/// <param name="time">Время</param>
		/// <param name="type">Тип информации</param>
		/// <param name="price">Цена</param>
		/// <param name="volume">Объем</param>
		/// <param name="ecn">Код биржи</param>
		protected void ProcessBestBidAsk(Security security, DateTime time, MarketDataType type, decimal price, decimal volume, string ecn = "")
		{
			// Quotes for a security without a Best subscription are dropped before they touch its
			// prices.
			if (!this.subscriptions.Check(security, SubscriptionType.Best))
				return;

			switch (type)
			{
				case MarketDataType.Bid:
					security.BestBidPrice = price;
					break;

				case MarketDataType.Ask:
					security.BestAskPrice = price;
					break;

				default:
					// Only Bid and Ask are accepted. Any other type throws to the caller after the
					// subscription check and before any price changes.
					throw new ArgumentOutOfRangeException("type");
			}

			// Prices and position PnL are updated even when the market data stream is off. Only
			// the outgoing event is suppressed.
			this.UpdatePositionsPnl(security);

			if (!this.MarketDataStreamEnabled)
				return;

			this.RaiseBestBidAsk(new MarketDepth
			{
				Security = security,
				Time = time,
				Type = type,
				ECN = ecn,
				Price = price,
				Volume = volume
			});
		}

		/// <summary>
		/// Обработать информацию о первых уровнях рыночных данных (best_bid, best_ask)
		/// </summary>
		/// <param name="securityId">Код инструмета</param>
		/// <param name="marketDepth">Обновленная информация</param>
		protected void ProcessBestBidAsk(TSecurityKey securityId, MarketDepth marketDepth)
		{
			var security = this.securities.TryGetValue(securityId);

			if (security == null)
				return;

			// The incoming depth object is changed in place and later raised as is, so subscribers
			// receive the caller's instance.
			marketDepth.Security = security;

			this.ProcessBestBidAsk(marketDepth);
		}

		/// <summary>
		/// Обработать информацию о первых уровнях рыночных данных (best_bid, best_ask)
		/// </summary>
		/// <param name="marketDepth">Обновленная информация</param>
		protected void ProcessBestBidAsk(MarketDepth marketDepth)
		{
			var security = marketDepth.Security;

			if (!this.subscriptions.Check(security, SubscriptionType.Best))
				return;

			switch (marketDepth.Type)
			{
				case MarketDataType.Bid:
					security.BestBidPrice = marketDepth.Price;
					break;

				case MarketDataType.Ask:
					security.BestAskPrice = marketDepth.Price;
					break;

				default:
					throw new ArgumentOutOfRangeException("marketDepth");
			}

			this.UpdatePositionsPnl(security);

			if (!this.MarketDataStreamEnabled)
				return;

			this.RaiseBestBidAsk(marketDepth);
		}

		/// <summary>
		/// Обработать информацию о тиках (ALL_TRADE)
		/// </summary>
		/// <param name="securityId">Код инструмета</param>
		/// <param name="id">Номер сообщения</param>
		/// <param name="time">Время</param>
		/// <param name="direction">Направление сделки</param>
		/// <param name="price">Цена</param>
		/// <param name="volume">Объем</param>
		/// <param name="ecn">Код биржи</param>
		/// <param name="openInterest">Открытый интерес</param>
		protected void ProcessTick(TSecurityKey securityId, long id, DateTime time, TradeDirection direction, decimal price, decimal volume, string ecn = "", decimal openInterest = 0)
		{
			var security = this.securities.TryGetValue(securityId);

			if (security == null)
				return;

			this.ProcessTick(security, id, time, direction, price, volume, ecn, openInterest);
		}

		/// <summary>
		/// Обработать информацию о тиках (ALL_TRADE)
		/// </summary>
		/// <param name="security">Код инструмета</param>
		/// <param name="id">Номер сообщения</param>
		/// <param name="time">Время</param>
		/// <param name="direction">Направление сделки</param>
		/// <param name="price">Цена</param>
		/// <param name="volume">Объем</param>
		/// <param name="ecn">Код биржи</param>
		/// <param name="openInterest">Открытый интерес</param>
		protected void ProcessTick(Security security, long id, DateTime time, TradeDirection direction, decimal price, decimal volume, string ecn = "", decimal openInterest = 0)
		{
			// When the stream is off, ticks are dropped entirely. Unlike quotes, they update no
			// state here.
			if (!this.MarketDataStreamEnabled)
				return;

			if (!this.subscriptions.Check(security, SubscriptionType.Prints))
				return;

			this.RaiseTick(new Trade
			{
				Security = security,
				Id = id, 
				ECN = ecn,
				Time = time,
				OrderDirection = direction,
				Price = price,
				Volume = volume,
				OpenInterest = openInterest
			});
		}

		/// <summary>
		/// Обработать информацию о тиках (ALL_TRADE)
		/// </summary>
		/// <param name="securityId">Код инструмента</param>
		/// <param name="trade">Информация о сделке</param>
		protected void ProcessTick(TSecurityKey securityId, Trade trade)
		{
			var security = this.securities.TryGetValue(securityId);

			if (security == null)
				return;

			this.ProcessTick(security, trade);
		}

		/// <summary>
		/// Обработать информацию о тиках (ALL_TRADE)
		/// </summary>
		/// <param name="security">Код инструмета</param>
		/// <param name="trade">Информация о сделке</param>
		protected void ProcessTick(Security security, Trade trade)
		{
			trade.Security = security;
			this.ProcessTick(trade);
		}

		/// <summary>
		/// Обработать информацию о тиках (ALL_TRADE)
		/// </summary>
		/// <param name="trade">Информация о сделке</param>
		protected void ProcessTick(Trade trade)
		{
			if (!this.MarketDataStreamEnabled)
				return;

			if (!this.subscriptions.Check(trade.Security, SubscriptionType.Prints))
				return;

			this.RaiseTick(trade);
		}

		/// <summary>
		/// Обработать информацию о маркет-деапфах (QUOTE)
		/// </summary>
		/// <param name="securityId">Код инструмета</param>
		/// <param name="action">Действие для пополнения информации о стакане рыночных данных</param>
		protected void ProcessMarketDepths(TSecurityKey securityId, Func<Security, ICollection<MarketDepth>> action)
		{
			var security = this.securities.TryGetValue(securityId);

			if (security == null)
				return;

			this.ProcessMarketDepths(security, action);
		}

		/// <summary>
		/// Обработать информацию о маркет-деапфах (QUOTE)
		/// </summary>
		/// <param name="security">Код инструмета</param>
		/// <param name="action">Действие для пополнения информации о стакане рыночных данных</param>
		protected void ProcessMarketDepths(Security security, Func<Security, ICollection<MarketDepth>> action)
		{
			if (security == null)
				throw new ArgumentNullException("security");

			if (!this.subscriptions.Check(security, SubscriptionType.Quotes))
				return;

			// вызываем заполнение
			var depths = action(security);

			// An empty result from the fill callback raises nothing, even when the stream is on.
			if (depths.Count <= 0)
				return;

			// если стрим заявок включен, то пробрасываем их наружу
			if (this.MarketDataStreamEnabled)
				this.RaiseMarketDepthsUpdate(depths);
		}

		/// <summary>
		/// Обработать информацию о заявке
		/// </summary>
		/// <typeparam name="T">Тип значения, влияющего на обновление информации о заявке</typeparam>
		/// <param name="accountId">Код портфеля</param>
		/// <param name="securityId">Код инструмента</param>
		/// <param name="extId">extId заявки</param>
		/// <param name="message">Сообщение </param>
		/// <param name="update">Процедура обратного вызова </param>
		protected void ProcessOrder<T>(TPortfolioKey accountId, TSecurityKey securityId, long extId, T message, Action<T, bool, Order> update)
			where T : TMessage
		{
			this.Process(accountId, securityId, message, (portfolio, security) =>
			{
				var isNew = false;
				var isCreated = false;

				var order = this.orders
					.GetOrAdd(extId, e =>
					{
						isNew = true;
						return this.Factory.GetOrCreateOrder(extId, c =>
						{
							isCreated = true;
							return new Order { ExtId = extId, Portfolio = portfolio, Security = security };
						});
					});

				// если это сервер, и только подгрузили заявку,
				// то запись с сервера игнорируем, так как заявка уже
				// может подгрузиться из сделок, и 
				// там будет точное состояние
				if (this.ServerMode && !isCreated && (order.State == OrderStates.Done || order.State == OrderStates.Failed))
					return;

				update(message, isNew, order);
				// An order reported for the first time, or the first report for an order still in
				// registeringOrders, is raised as new. Remove also ends the registering state.
				// Because of || short-circuiting, Remove runs only when isNew is false.
				this.RaiseOrder(order, null, isNew || this.registeringOrders.Remove(order));
			});
		}

		/// <summary>
		/// Обработать информацию о заявке
		/// </summary>
		/// <typeparam name="T">Тип значения, влияющего на обновление информации о заявке</typeparam>
		/// <param name="accountId">Код портфеля</param>
		/// <param name="securityId">Код инструмента</param>
		/// <param name="extId">extId заявки</param>
		/// <param name="message">Сообщение </param>
		/// <param name="update">Процедура обратного вызова </param>
		protected void ProcessOrder<T>(TPortfolioKey accountId, TSecurityKey securityId, long extId, T message, Func<T, bool, Order, bool?> update)
			where T : TMessage
		{
			this.Process(accountId, securityId, message, (portfolio, security) =>
			{
				var isNew = false;
				var isCreated = false;

				var order = this.orders
					.GetOrAdd(extId, e =>
					{
						isNew = true;
						return this.Factory.GetOrCreateOrder(extId, c =>
						{
							isCreated = true;
							return new Order { ExtId = extId, Portfolio = portfolio, Security = security };
						});
					});

				// если это сервер, и только подгрузили заявку,
				// то запись с сервера игнорируем, так как заявка уже
				// может подгрузиться из сделок, и 
				// там будет точное состояние
				if (this.ServerMode && !isCreated && (order.State == OrderStates.Done || order.State == OrderStates.Failed))
					return;

				// The callback decides whether to raise at all: null suppresses the event, true
				// forces NewOrders, and false still yields NewOrders if the order was still
				// registering.
				var raise = update(message, isNew, order);

				if (raise != null)
					this.RaiseOrder(order, null, raise.Value || this.registeringOrders.Remove(order));
			});
		}

		/// <summary>
		/// Обработать информацию о заявке
		/// </summary>
		/// <typeparam name="T">Тип значения, влияющего на обновление информации о заявке</typeparam>
		/// <param name="extId">extId заявки</param>
		/// <param name="message">Сообщение </param>
		/// <param name="update">Процедура обратного вызова </param>
		protected void ProcessOrder<T>(long extId, T message, Action<T, Order> update)
			where T : TMessage
		{
			// Unlike the keyed overloads, this one never creates an order or parks the message. An
			// unknown ExtId throws to the caller of OnProcess.
			var order = this.orders.TryGetValue(extId);

			if (order == null)
				throw new InvalidOperationException(string.Format(Resources.Log_OrderNotFoundByExtId, extId));

			update(message, order);
			this.RaiseOrder(order, null, this.registeringOrders.Remove(order));
		}

		/// <summary>
		/// Обработать информацию об ошибке
		/// </summary>
		/// <typeparam name="T">Тип значения, влияющего на обновление информации о заявке</typeparam>
		/// <param name="accountId">Код портфеля</param>
		/// <param name="securityId">Код инструмента</param>
		/// <param name="extId">extId заявки</param>
		/// <param name="message">Сообщение </param>
		/// <param name="error">Ошибка </param>
		protected void ProcessOrderError<T>(TPortfolioKey accountId, TSecurityKey securityId, long extId, T message, string error)
			where T : TMessage
		{
			this.Process(accountId, securityId, message, (portfolio, security) =>
			{
				var isNew = false;

				var order = this.orders
					.GetOrAdd(extId, e =>
					{
						isNew = true;
						return this.Factory.GetOrCreateOrder(extId, c => new Order { ExtId = extId, Portfolio = portfolio, Security = security });
					});

				this.ProcessOrderError(order, error, isNew);
			});
		}

		/// <summary>
		/// Обработать информацию об ошибке
		/// </summary>
		/// <param name="order">Заявка </param>
		/// <param name="error">Ошибка </param>
		/// <param name="isNew">Новая или нет заявка</param>
		protected void ProcessOrderError(Order order, string error, bool isNew)
		{
			// Remove runs unconditionally here, so an error always ends the registering state,
			// even when isNew is already true.
			var isRegistered = this.registeringOrders.Remove(order);

			// если это ошибка регистрации заявки, то выполняем установку состояния
			if (isNew || isRegistered)
				order.State = OrderStates.Failed;

			// The isNew flag passed on picks the event: true gives OrdersRegisterFailed, false
			// gives OrdersCancelFailed plus the pending-modification check.
			this.RaiseOrder(order, error, isNew || isRegistered);
		}

		/// <summary>
		/// Обработать информацию об ошибке
		/// </summary>
		/// <param name="extId">extId заявки</param>
		/// <param name="error">Ошибка </param>
		/// <param name="isNew">Новая или нет заявка</param>
		protected void ProcessOrderError(long extId, string error, bool isNew)
		{
			var order = this.orders.TryGetValue(extId);
			
			if (order != null)
				this.ProcessOrderError(order, error, isNew);
			else
				LoggerHelper.LogWarn(this, Resources.Log_OrderByExtIdNotFoundForFailed, extId, error);
		}

		/// <summary>
		/// Обработать информацию об ошибке
		/// </summary>
		/// <param name="extId">extId заявки</param>
		/// <param name="error">Ошибка </param>
		protected void ProcessOrderError(long extId, string error)
		{
			this.ProcessOrderError(extId, error, false);
		}

		/// <summary>
		/// Обработать информацию о заявке
		/// </summary>
		/// <param name="extId">extId заявки</param>
		/// <param name="process">Процедура обратного вызова </param>
		protected void ProcessOrder(long extId, Action<Order> process)
		{
			var order = this.orders.TryGetValue(extId);

			if (order != null)
				process(order);
			else
				LoggerHelper.LogWarn(this, Resources.Log_OrderNotFoundByExtId, extId);
		}

		/// <summary>
		/// Обработать информацию о сделке
		/// </summary>
		/// <typeparam name="T">Тип значения, влияющего на обновление информации о сделке</typeparam>
		/// <param name="accountId">Код портфеля</param>
		/// <param name="securityId">Код инструмента</param>
		/// <param name="extId">extId заявки</param>
		/// <param name="orderId">orderId заявки</param>
		/// <param name="tradeId">Номер сделки</param>
		/// <param name="message">Сообщение </param>
		/// <param name="update">Процедура обратного вызова </param>
		protected void ProcessMyTrade<T>(TPortfolioKey accountId, TSecurityKey securityId, long extId, string orderId, string tradeId, T message, Action<T, MyTrade> update)
			where T : TMessage
		{
			this.Process(accountId, securityId, message, (portfolio, security) =>
			{
				var order = this.orders.TryGetValue(extId);

				if (order == null)
				{
					// ищем заявку по ее номеру
					order = this.orders.Values.FirstOrDefault(o => o.Id == orderId);

					if (order == null)
					{
						// сделка пришла раньше заявки, откладываем сообщение до ее получения
						if (extId != 0)
							this.orderMessages.GetOrAdd("Заявка с ExtID = " + extId, e => new List<TMessage>()).Add(message);
						else
							this.orderMessages.GetOrAdd("OrderId = " + orderId, e => new List<TMessage>()).Add(message);

						return;
					}
				}

				var isNew = false;
				var isCreated = false;

				var myTrade = this.myTrades
					.GetOrAdd(tradeId, e =>
					{
						isNew = true;
						return this.Factory.GetOrCreateMyTrade(tradeId, c =>
						{
							isCreated = true;
							var trade = new MyTrade
							{
								Order = order,
								Security = security,
								Portfolio = portfolio,
								OrderDirection = order.Direction,
								Id = tradeId,
								IsNew = true
							};

							return trade;
						});
					});

				// в серверном режиме сделки, уже известные фабрике, не обрабатываем
				if (this.ServerMode && !isCreated)
					return;

				// если это запоздавший апдейт, то нет смысла его обрабатывать.
				if (!isNew)
					return;

				update(message, myTrade);
				LoggerHelper.LogInfo(this, "Собственная сделка. Z={0}", myTrade);
				this.RaiseMyTrades(new[] { myTrade });
			});
		}

		/// <summary>
		/// Обработать информацию о сделке
		/// </summary>
		/// <typeparam name="T">Тип значения, влияющего на обновление информации о сделке</typeparam>
		/// <param name="extId">extId заявки</param>
		/// <param name="tradeId">Номер сделки</param>
		/// <param name="message">Сообщение </param>
		/// <param name="update">Процедура обратного вызова </param>
		protected void ProcessMyTrade<T>(long extId, string tradeId, T message, Action<T, MyTrade> update)
			where T : TMessage
		{
			var order = this.orders.TryGetValue(extId);

			// This overload has only the ExtId, so an unknown order always parks the message under
			// the ExtId key. There is no fallback by broker Id.
			if (order == null)
			{
				this.orderMessages.GetOrAdd("Заявка с ExtID = " + extId, e => new List<TMessage>()).Add(message);
				return;
			}

			var isNew = false;
			var isCreated = false;

			var myTrade = this.myTrades
				.GetOrAdd(tradeId, e =>
				{
					isNew = true;
					return this.Factory.GetOrCreateMyTrade(tradeId, c =>
					{
						isCreated = true;
						var trade = new MyTrade
						{
							Order = order,
							Security = order.Security,
							Portfolio = order.Portfolio,
							OrderDirection = order.Direction,
							Id = tradeId
						};

						return trade;
					});
				});

			// в серверном режиме сделки, уже известные фабрике, не обрабатываем
			if (this.ServerMode && !isCreated)
				return;

			// если это запоздавший апдейт, то нет смысла его обрабатывать.
			if (!isNew)
				return;

			update(message, myTrade);
			LoggerHelper.LogInfo(this, "Собственная сделка. Z={0}", myTrade);
			this.RaiseMyTrades(new[] { myTrade });
		}
		
		/// <summary>
		/// Обновляет информацию по позициям, данные по которым пришли с сервера, с учетом новостей из заявок и сделок
		/// </summary>
		/// <param name="security"></param>
		protected virtual void UpdatePositionsPnl(Security security)
		{
		}

		/// <summary>
		/// Вызывает событие подключения
		/// </summary>
		protected void RaiseConnected()
		{
			// Repeated calls raise Connected only once per connection. The flag is set before the
			// event so handlers see IsConnected as true.
			if (this.IsConnected)
				return;

			LoggerHelper.LogInfo(this, Resources.Log_FeedConnected);

			this.IsConnected = true;
			this.Connected.SafeInvoke();
		}

		/// <summary>
		/// Вызывает событие отключения
		/// </summary>
		protected void RaiseDisconnected()
		{
			// Disconnected is raised only when the state actually changes from connected.
			if (!this.IsConnected)
				return;

			LoggerHelper.LogInfo(this, Resources.Log_FeedDisconnected);

			this.IsConnected = false;
			this.Disconnected.SafeInvoke();
		}

		/// <summary>
		/// Вызывает событие обновления позиции
		/// </summary>
		/// <param name="position">Позиция </param>
		/// <param name="isNew">Новая или нет</param>
		protected void RaisePosition(Position position, bool isNew)
		{
			if (isNew)
			{
				LoggerHelper.LogInfo(this, Resources.Log_NewPositionReceived, position);
				(this.NewPositions).SafeInvoke(new[] { position });
			}
			else
			{
				LoggerHelper.LogDebug(this, Resources.Log_PositionReceived, position);
				(this.PositionsChanged).SafeInvoke(new[] { position });
			}
		}

		/// <summary>
		/// Вызывает событие обновления портфеля
		/// </summary>
		/// <param name="portfolio">Портфель</param>
		/// <param name="isNew">Новый или нет</param>
		private void RaisePortfolio(Portfolio portfolio, bool isNew)
		{
			if (isNew)
			{
				LoggerHelper.LogInfo(this, Resources.Log_PortfolioReceived, portfolio);
				(this.NewPortfolios).SafeInvoke(new[] { portfolio });
			}
			else
			{
				LoggerHelper.LogDebug(this, Resources.Log_PortfolioReceived, portfolio);
				(this.PortfoliosChanged).SafeInvoke(new[] { portfolio });
			}
		}

		/// <summary>
		/// Вызывает событие обновления заявки
		/// </summary>
		/// <param name="order">Заявка</param>
		/// <param name="error">Ошибка</param>
		/// <param name="isNew">Новая или нет</param>
		protected void RaiseOrder(Order order, string error, bool isNew)
		{
			// операция завершилась успешно
			if (error == null)
			{
				if (isNew)
				{
					LoggerHelper.LogInfo(this, Resources.Log_NewOrderReceived, order);
					(this.NewOrders).SafeInvoke(new[] { order });

					// порой биржа может присылать сделки раньше, чем информацию о зарегистрированной заявке
					// проверим, быть может было подгружены сделки с неизвестным номером заявки
					var trades = this.orderMessages.TryGetAndRemove("Заявка с ExtID = " + order.ExtId) ?? this.orderMessages.TryGetAndRemove("OrderId = " + order.Id);
					
					if (trades == null)
						return;

					LoggerHelper.LogInfo(this, Resources.Log_TradesApproved, trades.Count, order.Id, order.ExtId);
					// Replay goes through OnProcess after NewOrders has fired, so subscribers see
					// the order before its fills.
					trades.ForEach(this.OnProcess);

					return;
				}

				LoggerHelper.LogInfo(this, Resources.Log_FeedOrderReceived, order);
				(this.OrderChanged).SafeInvoke(order);

				// The modification follow-up only runs for changes to an existing order, never for
				// its first report.
				this.OnRaisePostChangedOrder(order);
				return;
			}

			LoggerHelper.LogInfo(this, Resources.Log_FeedOrderReceivedFailed, order, error, isNew ? "NEW" : "CANCEL");
			if (!isNew)
			{
				this.OrdersCancelFailed.SafeInvoke(error, order);
				this.OnRaisePostCanceledOrder(order, error);
			}
			else
				this.OrdersRegisterFailed.SafeInvoke(error, order);
		}

		/// <summary>
		/// Вызывает событие получения ответа на поиск инструментов
		/// </summary>
		/// <param name="filter">Фильтр инструментов</param>
		/// <param name="error">Ошибка</param>
		/// <param name="securities">Инструменты, входящие в фильтр</param>
		protected void RaiseSearchSecuritiesResult(SecurityFilter filter, Exception error, IEnumerable<Security> securities)
		{
			// Copied into an array once, so the public event and the internal resubscription step
			// see the same sequence.
			var args = securities.CastToArray();
			this.SearchSecuritiesResult.SafeInvoke(filter, error, args);
			this.OnSearchSecuritiesResult(filter, error, args);
		}

		/// <summary>
		/// Вызывается на событие получения ответа на запрос о регистрации нового инструмента
		/// </summary>
		/// <param name="security">Регистрируемый инструмент</param>
		/// <param name="subscriptionType">Тип подписки.</param>
		/// <param name="error">Ошибка</param>
		protected void RaiseRegisterSecurityResult(Security security, SubscriptionType subscriptionType, Exception error)
		{
			if (error != null)
			{
				// A failed registration withdraws that subscription type. Later data for it is
				// then filtered out and it is not restored on reconnect.
				this.subscriptions.Remove(security, subscriptionType);
			}

			this.RegisterSecurityResult.SafeInvoke(security, error);
		}

		/// <summary>
		/// Метод вызывает событие о получении ответа на запрос подписки на торговый инструмент
		/// </summary>
		/// <param name="securities">Статистика по торговым инструментам</param>
		/// <param name="error">Ошибка.</param>
		protected void RaiseSubscribeMarketDataResult(IEnumerable<Security> securities, Exception error)
		{
			if (this.SubscribeMarketDataResult == null)
				return;

			this.SubscribeMarketDataResult(securities, error);
		}

		/// <summary>
		/// Метод вызывает событие о получении ответа на запрос об отписке от торгового инструмента.
		/// </summary>
		/// <param name="securities">Статистика по торговым инструментам</param>
		/// <param name="error">Ошибка.</param>
		protected void RaiseUnsubscribeMarketDataResult(IEnumerable<Security> securities, Exception error)
		{
			if (this.UnsubscribeMarketDataResult == null)
				return;

			this.UnsubscribeMarketDataResult(securities, error);
		}
		
		/// <summary>
		/// Вызывает событие маркет-дэпфа
		/// </summary>
		/// <param name="depths">Маркет-дэпфы</param>
		protected void RaiseMarketDepthsUpdate(IEnumerable<MarketDepth> depths)
		{
			// The stream check is repeated because derived connectors may call this directly.
			if (this.MarketDataStreamEnabled)
				this.MarketDepthsUpdate.SafeInvoke(depths);
		}

		/// <summary>
		/// Вызывает событие маркет-дэпфа
		/// </summary>
		/// <param name="marketDepth">Маркет-дэпф</param>
		private void RaiseBestBidAsk(MarketDepth marketDepth)
		{
			this.BestBidAskUpdates.SafeInvoke(marketDepth);
		}

		/// <summary>
		/// Вызывает событие ошибки
		/// </summary>
		/// <param name="excp">Ошибка</param>
		protected void RaiseError(Exception excp)
		{
			this.Error.SafeInvoke(excp);
		}

		/// <summary>
		/// Вызывает событие новости
		/// </summary>
		/// <param name="news">Новость</param>
		protected void RaiseNews(News news)
		{
			LoggerHelper.LogInfo(this, Resources.Log_NewsReceived, news);
			this.NewNews.SafeInvoke(news);
		}

		/// <summary>
		/// Вызывает событие, информирующее об изменении состояния инструмента
		/// </summary>
		/// <param name="security">Инструмент</param>
		protected void RaiseSecurityChanged(Security security)
		{
			this.SecurityChanged.SafeInvoke(security);
		}

		/// <summary>
		/// Вызывает событие ошибки по заявке
		/// </summary>
		/// <param name="order">Заявка</param>
		/// <param name="error">Ошибка</param>
		/// <param name="isNew">Новая или нет</param>
		protected virtual void RaiseOrderError(Order order, string error, bool isNew)
		{
			this.RaiseOrder(order, error, isNew);
		}

		/// <summary>
		/// Обрабатывает информацию по инструменту
		/// </summary>
		/// <param name="id">Код инструмента</param>
		/// <param name="security">Инструмент</param>
		/// <param name="isNew">Новый или нет</param>
		private void RaiseSecurity(TSecurityKey id, Security security, bool isNew)
		{
			if (!isNew)
				return;

			LoggerHelper.LogDebug(this, Resources.Log_NewSecurityReceived, security);
			(this.NewSecurities).SafeInvoke(new[] { security });
			
			// Removed before replay, so a replayed message that parks itself again starts a new
			// list and cannot be processed twice in this loop.
			var messages = this.securityMessages.TryGetAndRemove(id);

			if (messages == null)
				return;

			LoggerHelper.LogInfo(this, Resources.Log_SecurityApproved, messages.Count, security.Code);
			
			foreach (var message in messages)
				this.OnProcess(message);
		}

		/// <summary>
		/// Вызывает событие получение своей сделки
		/// </summary>
		/// <param name="trades">Сделки</param>
		private void RaiseMyTrades(MyTrade[] trades)
		{
			this.NewMyTrades.SafeInvoke(trades);
		}

		/// <summary>
		/// Вызывает событие получение тиков
		/// </summary>
		/// <param name="trade">Тик</param>
		private void RaiseTick(Trade trade)
		{
			// Each tick gets its stamp before it is published.
			this.tradeTimeStamper.StampTrade(trade);
			this.NewTrades.SafeInvoke(new[] { trade });
		}

		/// <summary>
		/// Выполняет поиск торговых инструментов по фильтру
		/// </summary>
		/// <param name="filter">Фильтр инструментов</param>
		public void SearchSecurities(SecurityFilter filter)
		{
			if (filter == null)
				throw new ArgumentNullException("filter");

			try
			{
				this.CheckConnection(Resources.Log_MethodNameSearchSecurities);
				LoggerHelper.LogInfo(this, Resources.Log_SearchSecurities, filter);
				this.OnSearchSecurities(filter);
			}
			catch (Exception ex)
			{
				this.RaiseSearchSecuritiesResult(filter, ex, Enumerable.Empty<Security>());
			}
		}
		
		/// <summary>
		/// Подписывает на рыночные данные инструменты, поиск по которым завершен
		/// </summary>
		private void OnSearchSecurities()
		{
			Security[] securities;

			// The keys are taken and the pending table cleared under one lock, so results arriving
			// at the same time cannot land in a table that is half cleared.
			lock (this.pendingFilters.SyncRoot)
			{
				securities = this.pendingFilters.Keys.ToArray();
				this.pendingFilters.Clear();
			}

			// Subscription types are regrouped per security set, so each type is requested once
			// for all securities that share it.
			foreach (var subscription in this.subscriptions.Get(securities))
			{
				LoggerHelper.LogInfo(this, Resources.Log_SubscribeToFoundSecurities, subscription.Value.Select(s => s.SecurityId).Join(Resources.String_InstrumentDelimiter), subscription.Key);
				this.OnSubscribeMarketData(subscription.Value, subscription.Key);
			}
		}

		private void OnSubscribeMarketData()
		{
			// список инструментов для подписки на ранее полученные данные о рынке
			var securities = this.subscriptions.GetKeys();
			 
			// With no earlier subscriptions there is nothing to restore and no searches are sent.
			if (securities.Length == 0)
				return;

			LoggerHelper.LogInfo(this, Resources.Log_ReconnectMarketData, securities.Select(s => s.SecurityId).Join(Resources.String_InstrumentDelimiter));

			// выполняем подписку
			foreach (var security in securities.OrderBy(s => s.IsinId))
			{
				// проставляем код на случай, когда нет фильтра
				var filter = this.securityFilters.TryGetValue(security) ?? new SecurityFilter { Code = security.Code, Exchange = security.Exchange, Id = security.SecurityId };
				// Add throws if the security is already pending, for example when a second restore
				// starts before the first one's results arrive.
				this.pendingFilters.Add(security, filter);
			}

			// обработка запросов на поиск
			foreach (var filter in this.pendingFilters.Cache)
			{
				this.OnSearchSecurities(filter);
			}
		}

		private void OnSearchSecuritiesResult(SecurityFilter filter, Exception error, IEnumerable<Security> securities)
		{
			if (error == null)
			{
				foreach (var security in securities)
				{
					// запоминаем фильтр, по которому найден инструмент
					this.securityFilters[security] = filter;

					lock (this.pendingFilters.SyncRoot)
					{
						// A null value marks a pending security whose search has answered.
						// Securities found but not pending are not added.
						if (this.pendingFilters.ContainsKey(security))
							this.pendingFilters[security] = null;
					}
				}
			}
			else
			{
				// если ошибка, то удаляем запись из списка выполняемых запросов
				lock (this.pendingFilters.SyncRoot)
				{
					// After a failed search, every pending security waiting on that filter
					// instance is dropped and will not be resubscribed.
					this.pendingFilters.RemoveWhere(p => p.Value == filter);
				}
			}

			// Subscriptions are sent only when all pending searches have answered. If any entry is
			// still non-null, nothing happens yet.
			if (this.pendingFilters.Any() && this.pendingFilters.All(f => f.Value == null))
				this.OnSearchSecurities();
		}

		/// <summary>
		/// Делает подписку на рыночные данные по указанным инструментам
		/// </summary>
		/// <param name="securities">Инструменты для подписки на рыночные данные</param>
		/// <param name="subscriptionTypes">Тип подписки.</param>
		public void SubscribeToMarketData(IEnumerable<Security> securities, SubscriptionType subscriptionTypes)
		{
			// проверка аргументов
			if (securities == null)
				throw new ArgumentNullException("securities");

			// если включен серверный режим, то подписка ни для кого не делается
			if (this.ServerMode)
				return;

			// проверяем, есть ли уже подписки на указанные инструменты,
			// вычленяя в свои категории
			var links = new Dictionary<SubscriptionType, List<Security>>();

			Security security = null;

			foreach (var temp in securities)
			{
				security = temp;

				// The counter returns only the types not already subscribed for this security.
				// None means nothing new to request.
				var subscription = this.subscriptions.Add(security, subscriptionTypes);

				if (subscription == SubscriptionType.None)
					continue;

				// Securities are grouped by the types still missing, so each group goes out as one
				// request.
				links
					.GetOrAdd(subscription)
					.Add(security);
			}

			// если какие-то остались, значит есть запрос и на них
			foreach (var subscription in links)
			{
				LoggerHelper.LogInfo(this, Resources.Log_SubscribeToMarketData, subscription.Value.Join(Resources.String_InstrumentDelimiter), subscription.Key);

				// если только подписываемся, а потом делаем запрос  - не корректно
				// ситуация зависит от протокола отдачи рыночных данных

				try
				{
					// When not connected, the counter has already recorded the request. The
					// failure is reported through SubscribeMarketDataResult, and the recorded
					// subscription is restored by OnConnected on the next connect.
					this.CheckConnection(Resources.Log_MethodNameSubscriptionOnMarketData);
					this.OnSubscribeMarketData(subscription.Value, subscription.Key);
				}
				catch(Exception ex)
				{
					LoggerHelper.LogError(this, string.Format(Resources.Log_SubscribeToMarketDataFailed, subscription.Key), ex);
					this.RaiseSubscribeMarketDataResult(subscription.Value, ex);
				}
			}
		}

		/// <summary>
		/// Обрабатывает подписку на рыночные данные по указанным инструментам.
		/// </summary>
		/// <param name="securities">Инструменты для подписки на рыночные данные.</param>
		/// <param name="subscription">Тип подписки.</param>
		protected virtual void OnSubscribeMarketData(IEnumerable<Security> securities, SubscriptionType subscription)
		{
			foreach (var security in securities)
			{
				this.OnSubscribeMarketData(security, subscription);
			}
		}

		/// <summary>
		/// Делает подписку на рыночные данные по указанному инструменту
		/// </summary>
		/// <param name="security">Инструмент для подписки на рыночные данные.</param>
		/// <param name="subscriptionTypes">Тип подписки.</param>
		public void SubscribeToMarketData(Security security, SubscriptionType subscriptionTypes)
		{
			if (security == null)
				throw new ArgumentNullException("security");

			if (this.ServerMode)
				return;

			var subscription = this.subscriptions.Add(security, subscriptionTypes);

			if (subscription == SubscriptionType.None)
				return;

			LoggerHelper.LogInfo(this, Resources.Log_SubscribeToMarketData, security, subscription);
			
			// если только подписываемся, а потом делаем запрос  - не корректно
			// ситуация зависит от протокола отдачи рыночных данных
			try
			{
				this.CheckConnection(Resources.Log_MethodNameSubscriptionOnMarketData);
				this.OnSubscribeMarketData(security, subscription);
			}
			catch (Exception ex)
			{
				LoggerHelper.LogError(this, string.Format(Resources.Log_SubscribeToMarketDataFailed, subscription), ex);
				this.RaiseSubscribeMarketDataResult(new[] { security }, ex);
			}
		}

		/// <summary>
		/// Отменяет подписку на рыночные данные по указанным инструментам.
		/// </summary>
		/// <param name="securities">Инструменты для отмены подписки на рыночные данные.</param>
		/// <param name="subscriptionTypes">Типы подписок для отмены подписки.</param>
		public void UnsubscribeFromMarketData(IEnumerable<Security> securities, SubscriptionType subscriptionTypes)
		{
			// проверка аргументов
			if (securities == null)
				throw new ArgumentNullException("securities");

			// если включен серверный режим, то подписка ни для кого не делается
			if (this.ServerMode)
				return;

			// проверяем, есть ли уже подписки на указанные инструменты,
			// вычленяя в свои категории
			var links = new Dictionary<SubscriptionType, List<Security>>();

			Security security = null;

			foreach (var temp in securities)
			{
				security = temp;

				// Returns the types actually released for this security. None, for example while
				// other subscribers still hold them, sends nothing.
				var subscription = this.subscriptions.Remove(security, subscriptionTypes);

				if (subscription == SubscriptionType.None)
					continue;

				links.GetOrAdd(subscription).Add(security);
			}

			// если какие-то остались, значит есть запрос и на них
			foreach (var subscription in links)
			{
				LoggerHelper.LogInfo(this, Resources.Log_UnsubscribeFromMarketData, subscription.Value.Join(Resources.String_InstrumentDelimiter), subscription.Key);

				try
				{
					this.CheckConnection(Resources.Log_MethodNameUnsubscriptionOnMarketData);
					this.OnUnsubscribeFromMarketData(subscription.Value, subscription.Key);
				}
				catch (Exception ex)
				{
					// Unsubscribe failures are reported only through the event, without logging.
					this.RaiseUnsubscribeMarketDataResult(subscription.Value, ex);
				}
			}
		}

		/// <summary>
		/// Обрабатывает отмену подписки на рыночные данные по указанным инструментам.
		/// </summary>
		/// <param name="securities">Инструменты для отмены подписки на рыночные данные.</param>
		/// <param name="subscription">Тип подписки.</param>
		protected virtual void OnUnsubscribeFromMarketData(IEnumerable<Security> securities, SubscriptionType subscription)
		{
			foreach (var security in securities)
			{
				this.OnUnsubscribeMarketData(security, subscription);
			}
		}

		/// <summary>
		/// Отменяет подписку на рыночные данные по указанному инструменту.
		/// </summary>
		/// <param name="security">Инструмент для отмены подписки на рыночные данные.</param>
		/// <param name="subscriptionTypes">Тип подписки.</param>
		public void UnsubscribeFromMarketData(Security security, SubscriptionType subscriptionTypes)
		{
			if (security == null)
				throw new ArgumentNullException("security");

			if (this.ServerMode)
				return;

			var subscription = this.subscriptions.Remove(security, subscriptionTypes);

			if (subscription == SubscriptionType.None)
				return;

			LoggerHelper.LogInfo(this, Resources.Log_UnsubscribeFromMarketData, security, subscription);

			try
			{
				this.CheckConnection(Resources.Log_MethodNameUnsubscriptionOnMarketData);
				this.OnUnsubscribeMarketData(security, subscription);
			}
			catch (Exception ex)
			{
				this.RaiseUnsubscribeMarketDataResult(new[] { security }, ex);
			}
		}

		/// <summary>
		/// Обрабатывает фильтр на торговые инструменты
		/// </summary>
		/// <param name="filter">Фильтр инструментов</param>
		protected abstract void OnSearchSecurities(SecurityFilter filter);

		/// <summary>
		/// Обрабатывает запрос на торговый инструмент
		/// </summary>
		/// <param name="securityId">Торговый инструмент</param>
		protected abstract void OnSearchSecurities(TSecurityKey securityId);

		/// <summary>
		/// Обрабатывает подписку на рыночные данные по указанному инструменту
		/// </summary>
		/// <param name="security">Инструмент</param>
		/// <param name="subscriptionTypes">Тип подписки.</param>
		protected abstract void OnSubscribeMarketData(Security security, SubscriptionType subscriptionTypes);

		/// <summary>
		/// Обрабатывает отмену подписки на рыночные данные по указанному инструменту
		/// </summary>
		/// <param name="security">Инструмент</param>
		/// <param name="subscriptionTypes">Тип подписки.</param>
		protected abstract void OnUnsubscribeMarketData(Security security, SubscriptionType subscriptionTypes);

		/// <summary>
		/// Получает список маршрутов через которые можно делать заявки по данному инструменту
		/// </summary>
		/// <param name="security">Инструменты для поиска маршрутов</param>
		/// <returns>Список маршрутов или NULL в случае отсёутствия поддержки</returns>
		public IEnumerable<string> GetRoutes(Security security)
		{
			if (security == null)
				throw new ArgumentNullException("security");

			return this.OnGetRoutes(security);
		}

		/// <summary>
		///  Получает список маршрутов через которые можно делать заявки по данному инструменту.
		/// </summary>
		/// <param name="security">Инструменты для поиска маршрутов.</param>
		protected virtual IEnumerable<string> OnGetRoutes(Security security)
		{
			// By default no routes are offered.
			return Enumerable.Empty<string>();
		}

		/// <summary>
		/// Получает список портфелей через которые можно делать заявки по данному инструменту
		/// </summary>
		/// <param name="security">Инструменты для поиска портфелей.</param>
		/// <returns>Список портфелей или NULL в случае отсёутствия поддержки</returns>
		public IEnumerable<Portfolio> GetPortfolios(Security security)
		{
			if (security == null)
				throw new ArgumentNullException("security");

			return this.OnGetPortfolios(security);
		}

		/// <summary>
		/// Получает список портфелей через которые можно делать заявки по данному инструменту.
		/// </summary>
		/// <param name="security">Инструменты для поиска портфелей.</param>
		protected virtual IEnumerable<Portfolio> OnGetPortfolios(Security security)
		{
			// By default every known portfolio is offered for any security.
			return this.Portfolios;
		}

		/// <summary>
		/// Получает заявку по его extId
		/// </summary>
		/// <param name="extId">extId заявки.</param>
		public Order TryGetOrder(long extId)
		{
			return this.orders.TryGetValue(extId);
		}

		/// <summary>
		/// Обработать входящую новую регистрацию заявки на торгового шлюза
		/// </summary>
		/// <param name="order">Заявка</param>
		public void RegisterOrder(Order order)
		{
			if (order == null)
				throw new ArgumentNullException("order");

			// A zero QuantityToFill is taken to mean "fill what is unfilled". Unfilled is read
			// here, before validation, because UpdateNewOrderTradingInfo does not clear it on this
			// path.
			if (order.QuantityToFill == 0)
				order.QuantityToFill = order.Unfilled;

			try
			{
				LoggerHelper.LogInfo(this, Resources.Log_OrderRegistration, order);

				this.CheckConnection(Resources.Log_MethodNameOrderRegistration);
				// With isActive = false this demands that the order has a security and a
				// portfolio, no broker Id, and, in client mode, no ExtId. An order that was
				// already sent once must be reset before it can be registered again.
				this.UpdateNewOrderTradingInfo(order, false);

				// A fresh order keeps Unfilled = 0 until now. It starts out fully unfilled, for
				// example QuantityToFill 5 gives Unfilled 5.
				if (order.Unfilled == 0)
					order.Unfilled = order.QuantityToFill;

				// если это режим сервера, то ставим отложенный ExtId для генерации
				// после апдейта заявки с сервера
				if (!this.ServerMode)
					order.ExtId = this.idGenerator.GetLong();

				// Added before OnRegisterOrder so that a confirmation or rejection arriving during
				// the send already finds the order marked as registering.
				this.registeringOrders.Add(order);

				// если ничего не было, то добавляем информацию о заявки по ключу
				this.orders.GetOrAdd(order.ExtId, e => order);

				this.OnRegisterOrder(order);
			}
			catch (Exception ex)
			{
				// Any exception, from validation, a missing connection or the derived
				// OnRegisterOrder, ends as OrdersRegisterFailed. The order is not removed from
				// registeringOrders or orders here.
				this.RaiseOrderError(order, ex.Message, true);
			}
		}

		/// <summary>
		/// Обработать входящую новую регистрацию наборов заявок на торговом шлюзе
		/// </summary>
		/// <param name="orders">Заявки</param>
		public void RegisterOrders(IEnumerable<Order> orders)
		{
			if (orders == null)
				throw new ArgumentNullException("orders");

			this.OnRegisterOrders(orders);
		}

		/// <summary>
		/// Обрабатывает моификацию заявки
		/// </summary>
		/// <param name="order">Старая заявка</param>
		/// <param name="neworder">Новая заявка</param>
		public void ModifyOrder(Order order, Order neworder)
		{
			if (order == null)
				throw new ArgumentNullException("order");

			if (neworder == null)
				throw new ArgumentNullException("neworder");

			try
			{
				LoggerHelper.LogInfo(this, Resources.Log_OrderReRegistration, order);

				if (order.State != OrderStates.Active)
					throw new InvalidOperationException(string.Format(Resources.Log_OrderCannotChangeState, order.ExtId, order.State));

				if (order.Type == OrderTypes.Market)
					throw new InvalidOperationException(string.Format(Resources.Log_OrderMarketCannotModified, order.ExtId));

				this.CheckConnection(Resources.Log_MethodNameOrderReRegistration);
				// The order of these three calls matters. The replacement is first cleared of
				// ExtId, Id, state, time and unfilled volume. The old order is then checked for
				// being active with a broker Id. Last, the cleared replacement is checked as a
				// not-yet-registered order, which would fail if it were not cleared first.
				this.UpdateNewOrderTradingInfo(neworder);
				this.UpdateNewOrderTradingInfo(order, true);
				this.UpdateNewOrderTradingInfo(neworder, false);

				// Clearing set Unfilled to 0, so the replacement starts with its whole
				// QuantityToFill unfilled. OnRaisePostChangedOrder later replaces QuantityToFill
				// with the old order's remainder.
				if (neworder.Unfilled == 0)
					neworder.Unfilled = neworder.QuantityToFill;
				
				// если это режим сервера, то ставим отложенный ExtId для генерации
				// после апдейта заявки с сервера
				if (!this.ServerMode)
					neworder.ExtId = this.idGenerator.GetLong();

				// Marking the replacement as registering makes its first confirmation come out as
				// NewOrders rather than OrderChanged, because RaiseOrder treats a successful
				// Remove here as "new".
				this.registeringOrders.Add(neworder);

				// если ничего не было, то добавляем информацию о заявки по ключу
				this.orders.GetOrAdd(neworder.ExtId, e => neworder);

				this.OnModifyOrder(order, neworder);
			}
			catch (Exception ex)
			{
				// Every failure before the cancel is sent, including a non-active or market order
				// and a missing connection, is reported against the replacement as a failed
				// registration. The old order is left untouched.
				this.RaiseOrderError(neworder, ex.Message, true);
			}
		}

		/// <summary>
		/// Обработать входящую отмену регистрации заявки на торговом шлюзе
		/// </summary>
		/// <param name="order">Заявка</param>
		public void CancelOrder(Order order)
		{
			if (order == null)
				throw new ArgumentNullException("order");

			try
			{
				LoggerHelper.LogInfo(this, Resources.Log_OrderCancellation, order);

				this.CheckConnection(Resources.Log_MethodNameOrderCancellation);
				this.UpdateNewOrderTradingInfo(order, true);

				// Each cancel request gets its own key from the same id generator as ExtIds, so it
				// never collides with an order's ExtId. orders maps this key to the cancelled
				// order so that replies to the cancel find it.
				var key = this.IdGenerator.GetLong();

				// Add, unlike GetOrAdd, throws on an existing key. A collision would be routed
				// into RaiseOrderError as a failed request.
				this.orders.Add(key, order);

				this.OnCancelOrder(order, key);
			}
			catch (Exception ex)
			{
				// A cancel that cannot be sent is reported with isNew = false, so RaiseOrder raises
				// OrdersCancelFailed for it rather than OrdersRegisterFailed.
				this.RaiseOrderError(order, ex.Message, false);
			}
		}

		/// <summary>
		/// Обработать входящую новую регистрацию наборов заявок на торговом шлюзе
		/// </summary>
		/// <param name="orders">Заявки</param>
		protected virtual void OnRegisterOrders(IEnumerable<Order> orders)
		{
			foreach (var order in orders)
			{
				this.RegisterOrder(order);
			}
		}

		/// <summary>
		/// Обрабатывает входящую новую регистрацию заявки на торговом шлюзе
		/// </summary>
		/// <param name="order">Заявка</param>
		protected abstract void OnRegisterOrder(Order order);

		/// <summary>
		/// Обрабатывает моификацию заявки
		/// </summary>
		/// <param name="order">Старая заявка</param>
		/// <param name="newOrder">Новая заявка</param>
		protected virtual void OnModifyOrder(Order order, Order newOrder)
		{
			try
			{
				LoggerHelper.LogInfo(this, "Модификация заявки {0}", order.ExtId);

				// TryAdd fails when a modification is already pending for the same old ExtId. A
				// second ModifyOrder on one order is therefore reported as a registration error
				// for the old order instead of overwriting the first replacement.
				if (!this.modifiedOrders.TryAdd(order.ExtId, newOrder))
					throw new InvalidOperationException(string.Format("При модификации заявки ({0}) произошла ошибка", order.ExtId));

				LoggerHelper.LogInfo(this, Resources.Log_OrderCancellation, order);
				// Modification is a cancel followed by a new registration. A fresh key is mapped
				// to the old order so the cancel reply, which carries this key, resolves back to
				// that order through the orders dictionary.
				var key = this.IdGenerator.GetLong();
				this.orders.Add(key, order);
				this.OnCancelOrder(order, key);
			}
			catch (Exception ex)
			{
				this.RaiseOrderError(order, ex.Message, true);
			}
		}

		/// <summary>
		/// Обрабатывает отмену регистрации заявки на торговом шлюзе
		/// </summary>
		/// <param name="order">Заявка</param>
		/// <param name="extId">extId заявки, уникальный идентификатор заявки</param>
		protected abstract void OnCancelOrder(Order order, long extId);

		/// <summary>
		/// Вычистить поля, связанные с режимом торгов
		/// </summary>
		/// <param name="order">Заявка</param>
		private void UpdateNewOrderTradingInfo(Order order)
		{
			// In server mode the ExtId is kept because the server's ExtId is what identifies the
			// order. In client mode it is reset so RegisterOrder or ModifyOrder can issue a fresh
			// one.
			if (!this.ServerMode)
				order.ExtId = default(long);

			// вычищаем информацию о ордере
			order.Id = string.Empty;
			order.State = OrderStates.None;
			order.Time = DateTime.MinValue;
			order.Unfilled = 0;
		}

		/// <summary>
		/// Проверяет служебную информацию в заявке
		/// </summary>
		/// <param name="order">Заявка</param>
		/// <param name="isActive">Активна или нет заявка</param>
		private void UpdateNewOrderTradingInfo(Order order, bool isActive)
		{
			if (order.Security == null)
				throw new InvalidOperationException(string.Format(Resources.Log_OrderWithoutInstrument, order.ExtId));
			
			if (order.Portfolio == null)
				throw new InvalidOperationException(string.Format(Resources.Log_OrderWithoutPortfolio, order.ExtId));

			if (isActive)
			{
				// "0" is treated the same as no broker Id. An order that never got a real Id
				// cannot be cancelled or modified.
				if (order.Id.IsNullOrEmpty() || order.Id == "0")
					throw new InvalidOperationException(string.Format(Resources.Log_OrderWithoutId, order.ExtId));

				if (order.State != OrderStates.Active)
					throw new InvalidOperationException(string.Format(Resources.Log_OrderCannotChangeState, order.ExtId, order.State));
			}
			else
			{
				// в серверном режиме можно выставлять немгновенные заявки, и в клиенте должен быть EXT_ID
				if (order.ExtId != default(long) && !this.ServerMode)
					throw new InvalidOperationException(string.Format(Resources.Log_OrderForRegistryHasExtId, order.ExtId));

				if (!order.Id.IsNullOrEmpty())
					throw new InvalidOperationException(string.Format(Resources.Log_OrderForRegistryHasId, order.ExtId));
			}
		}

		/// <summary>
		/// Проверяет, как отработала отмена старой заявки - сообщает,
		/// если была попытка отменить уже неактивную заявку
		/// </summary>
		/// <param name="order">Заявка</param>
		/// <param name="error">Ошибка</param>
		private void OnRaisePostCanceledOrder(Order order, string error)
		{
			// On a failed cancel, a pending modification for this order cannot go ahead. The
			// replacement is dropped from modifiedOrders and reported as a failed registration, so
			// its subscribers learn it was never sent.
			var originalOrder = this.modifiedOrders.TryGetAndRemove(order.ExtId);

			if (originalOrder == null)
				return;

			LoggerHelper.LogError(this, Resources.Log_AttemptToCancelNotActiveOrder, originalOrder, error);
			this.OrdersRegisterFailed.SafeInvoke(error, originalOrder);
		}

		/// <summary>
		/// Проверяет необходимость перерегистрации заявки, из-за пришедшей стадии отмены
		/// Повторно выставляет заявку на рынок, если она была успешно отменена
		/// </summary>
		/// <param name="order">Заявка</param>
		private void OnRaisePostChangedOrder(Order order)
		{
			// Completes a modification after the old order changes. ModifyOrder stored the
			// replacement under the old order's ExtId, so a hit here means this change answers the
			// cancel sent by OnModifyOrder. The replacement is then registered for whatever the
			// old order left unfilled. While the old order is still active, the entry stays
			// pending and nothing is registered yet.
			if (order.State == OrderStates.Active)
				return;

			var oldExtId = order.ExtId;
			var originalOrder = this.modifiedOrders.TryGetAndRemove(oldExtId);

			if (originalOrder == null)
				return;

			try
			{
				// The replacement takes over only the volume the old order did not fill. For
				// example, an old order for 10 that filled 3 before the cancel has Unfilled = 7,
				// so the replacement is sent for 7 and the 3 already filled are not traded twice.
				originalOrder.QuantityToFill = order.Unfilled;

				LoggerHelper.LogInfo(this, "Регистрация модифицированной заявки. Z={0} OldExtId={1}", originalOrder, oldExtId);
				// This goes straight to OnRegisterOrder and skips RegisterOrder. The replacement
				// already got its ExtId, its registeringOrders entry and its orders entry in
				// ModifyOrder, so running RegisterOrder again would reject it because it already
				// has an ExtId.
				this.OnRegisterOrder(originalOrder);
			}
			catch (Exception ex)
			{
				this.RaiseOrderError(originalOrder, ex.Message, true);
			}
		}

		/// <summary>
		/// Фабрика сущностей по умолчанию, создающая новые объекты
		/// </summary>
		private sealed class EntityFactory : IEntityFactory
		{
			public Security GetOrCreateSecurity(string securityId, Func<string, Security> create)
			{
				return create(securityId);
			}

			public Portfolio GetOrCreatePortfolio(string accountId, Func<string, Portfolio> create)
			{
				return create(accountId);
			}

			public Position GetOrCreatePosition(Portfolio portfolio, Security security, Func<Portfolio, Security, Position> create)
			{
				return create(portfolio, security);
			}

			public Order GetOrCreateOrder(long extId, Func<long, Order> create)
			{
				return create(extId);
			}

			public MyTrade GetOrCreateMyTrade(string tradeId, Func<string, MyTrade> create)
			{
				return create(tradeId);
			}
		}
	}
}
