/*
 * Gives a data feed connector its shared state and event plumbing. A subclass parses feed messages
 * in OnProcess and calls the protected Process methods, which find or create securities,
 * portfolios, orders, own trades and positions in synchronized maps and raise the matching events.
 * A message that names a security, portfolio or order not seen yet is parked under that key, and
 * for an unknown security a search is started. Parked messages are replayed through OnProcess when
 * the entity first appears. Connect and Disconnect run subclass hooks on a background task, and
 * the subclass reports the outcome through OnConnected and OnDisconnected. A modify is a cancel
 * followed by registering the replacement once the cancel is reported.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Utils.Common;
using Utils.Common.Collections;
using Utils.Common.Collections.Synchronized;
using Utils.Common.Logging;
using Utils.Common.Network;

namespace OBVENO.DataFeedsCore
{
    /// <summary>
    /// The type parameters are the feed's message type, the feed's own key types for portfolios and
    /// securities, and the position manager type created for each (portfolio, security, T+ limit)
    /// triple.
    /// </summary>
    public abstract class BaseConnector<TMessage, TPortfolioKey, TSecurityKey, TSecurityPositionManager> : BaseLoggerSource, IDataFeedConnector, ISupportChangePosition
        where TMessage : class
        where TSecurityPositionManager : ISecurityPositionManager
    {
        /// <summary>
        /// Built with this connector, a probe of IsConnected and OnConnect as the reconnect action.
        /// OnDisconnected starts it, and OnConnected and Disconnect stop it.
        /// </summary>
        private readonly ReconnectionTimer _reconnectionTimer;
        /// <summary>
        /// Runs with a 1500 ms period. CheckAveragePrice calls Reset on it whenever a position's
        /// average price is still not calculated, and each activation enqueues UpdateAveragePrices
        /// onto the message queue.
        /// </summary>
        private readonly ResettableTimer _averagePriceTimer;
        /// <summary>
        /// Seeded with the constructor's initialId. ExtIds for new orders, replacement orders and
        /// cancel requests all come from this one sequence.
        /// </summary>
        private readonly IdGenerator _idGenerator;
        /// <summary>
        /// When true, Disconnect goes ahead while a connect is still in progress. When false,
        /// Disconnect returns at once unless IsConnected is set.
        /// </summary>
        private readonly bool _allowDisconnectOnConnecting;
        /// <summary>
        /// The queue that runs OnProcess and enqueued actions. Replace it only through the
        /// MessageQueue property, which moves the heartbeat handler and the logger parent.
        /// </summary>
        private IMessageQueue<TMessage> _messageQueue;
        /// <summary>
        /// Set by Connect and cleared by OnConnected, OnDisconnected and OnConnectError.
        /// </summary>
        private bool _isConnecting;
        /// <summary>
        /// Set by Disconnect and cleared by Connect, OnDisconnected and OnDisconnectError.
        /// OnDisconnected reads it to tell a requested disconnect from a dropped connection.
        /// </summary>
        private bool _isDisconnecting;
        /// <summary>
        /// When false, quote, tick and depth events are suppressed, but best bid/ask prices, last
        /// trade price and position PnL are still updated.
        /// </summary>
        private bool _marketDataStreamEnabled;
        private IEntityFactory _factory;
        private string _dataPath;
        /// <summary>
        /// _serverMode makes the subscribe and unsubscribe calls no-ops and keeps caller-supplied
        /// ExtIds on orders. It also stops finished orders and pre-existing own trades from being
        /// reprocessed.
        /// </summary>
        private bool _isConnected, _reconnectOnFirstConnect, _serverMode;
        /// <summary>
        /// Backing delegates for the public events. Each Raise method invokes them with a
        /// null-conditional call, so an event with no subscribers costs nothing.
        /// </summary>
        private Action _connected, _disconnected;
        private Action<IEnumerable<MyTrade>> _newMyTrades;
        private Action<IEnumerable<Order>> _newOrders;
        private Action<IEnumerable<Position>> _newPositions;
        private Action<IEnumerable<Portfolio>> _newPortfolios;
        private Action<IEnumerable<Security>> _newSecurities;
        private Action<Order> _orderChanged;
        /// <summary>
        /// Both delegates take the error text first and the order second.
        /// </summary>
        private Action<string, Order> _ordersRegisterFailed, _ordersCancelFailed;
        private Action<IEnumerable<Portfolio>> _portfoliosChanged;
        private Action<IEnumerable<Position>> _positionsChanged;
        private Action<MarketDepth> _bestBidAskUpdates;
        private Action<IEnumerable<MarketDepth>> _marketDepthsUpdate;
        private Action<IEnumerable<Trade>> _newTrades;
        private Action<Exception> _error;
        private Action<SecurityFilter, Exception, IEnumerable<Security>> _searchSecuritiesResult;
        private Action<Security, Exception> _registerSecurityResult;
        private Action<News> _newNews;
        private Action<Security> _securityChanged;
        private Action<IEnumerable<Security>, Exception> _subscribeMarketDataResult, _unsubscribeMarketDataResult;

        public abstract bool IsSupportedServerOCO { get; }
        public virtual bool IsSupportedCrypto => false;
        public abstract bool IsSupportedStopOrders { get; }
        public abstract bool IsSupportedTradingFunctions { get; }
        public abstract bool IsSupportedRussianMarket { get; }
        public abstract bool IsSupportedAmericanFutures { get; }
        public abstract bool IsSupportedAmericanStocks { get; }
        
        /// <summary>
        /// Lets subclasses draw ExtIds from the same sequence that RegisterOrder, ModifyOrder and
        /// CancelOrder use.
        /// </summary>
        protected IIdGenerator IdGenerator => _idGenerator;
        
        public event Action Connected { add => _connected += value; remove => _connected -= value; }
        public event Action Disconnected { add => _disconnected += value; remove => _disconnected -= value; }
        public event Action<IEnumerable<MyTrade>> NewMyTrades { add => _newMyTrades += value; remove => _newMyTrades -= value; }
        public event Action<IEnumerable<Order>> NewOrders { add => _newOrders += value; remove => _newOrders -= value; }
        public event Action<IEnumerable<Position>> NewPositions { add => _newPositions += value; remove => _newPositions -= value; }
        public event Action<IEnumerable<Portfolio>> NewPortfolios { add => _newPortfolios += value; remove => _newPortfolios -= value; }
        public event Action<IEnumerable<Security>> NewSecurities { add => _newSecurities += value; remove => _newSecurities -= value; }
        public event Action<Order> OrderChanged { add => _orderChanged += value; remove => _orderChanged -= value; }

        public event Action<string, Order> OrdersRegisterFailed { add => _ordersRegisterFailed += value; remove => _ordersRegisterFailed -= value; }
        public event Action<string, Order> OrdersCancelFailed { add => _ordersCancelFailed += value; remove => _ordersCancelFailed -= value; }

        public event Action<IEnumerable<Portfolio>> PortfoliosChanged { add => _portfoliosChanged += value; remove => _portfoliosChanged -= value; }
        public event Action<IEnumerable<Position>> PositionsChanged { add => _positionsChanged += value; remove => _positionsChanged -= value; }
        public event Action<MarketDepth> BestBidAskUpdates { add => _bestBidAskUpdates += value; remove => _bestBidAskUpdates -= value; }
        public event Action<IEnumerable<MarketDepth>> MarketDepthsUpdate { add => _marketDepthsUpdate += value; remove => _marketDepthsUpdate -= value; }
        public event Action<IEnumerable<Trade>> NewTrades { add => _newTrades += value; remove => _newTrades -= value; }

        public event Action<Exception> Error { add => _error += value; remove => _error -= value; }
        public event Action<SecurityFilter, Exception, IEnumerable<Security>> SearchSecuritiesResult { add => _searchSecuritiesResult += value; remove => _searchSecuritiesResult -= value; }
        public event Action<Security, Exception> RegisterSecurityResult { add => _registerSecurityResult += value; remove => _registerSecurityResult -= value; }
        public event Action<News> NewNews { add => _newNews += value; remove => _newNews -= value; }
        public event Action<Security> SecurityChanged { add => _securityChanged += value; remove => _securityChanged -= value; }
        public event Action<IEnumerable<Security>, Exception> SubscribeMarketDataResult { add => _subscribeMarketDataResult += value; remove => _subscribeMarketDataResult -= value; }
        public event Action<IEnumerable<Security>, Exception> UnsubscribeMarketDataResult { add => _unsubscribeMarketDataResult += value; remove => _unsubscribeMarketDataResult -= value; }

        /// <summary>
        /// Keyed by the feed's portfolio key. Only the creating ProcessPortfolio overload adds
        /// entries.
        /// </summary>
        private readonly SyncDictionary<TPortfolioKey, Portfolio> _portfolios = new SyncDictionary<TPortfolioKey, Portfolio>();
        /// <summary>
        /// Keyed by the feed's security key. Only ProcessSecurity&lt;T&gt; adds entries, and a
        /// missing entry is what makes order, trade and position messages wait.
        /// </summary>
        private readonly SyncDictionary<TSecurityKey, Security> _securities = new SyncDictionary<TSecurityKey, Security>();
        /// <summary>
        /// One Position per triple, with a null T+ limit for plain positions. These entries survive
        /// ClearPositionManagers, so managers rebuilt after a reconnect wrap the same Position
        /// objects.
        /// </summary>
        private readonly SyncDictionary<(Portfolio, Security, TPlusLimits?), Position> _positions = new SyncDictionary<(Portfolio, Security, TPlusLimits?), Position>();
        /// <summary>
        /// Shares its key with _positions. It is emptied on every Connect.
        /// </summary>
        private readonly SyncDictionary<(Portfolio, Security, TPlusLimits?), TSecurityPositionManager> _positionManagers = new SyncDictionary<(Portfolio, Security, TPlusLimits?), TSecurityPositionManager>();
        /// <summary>
        /// Keyed by ExtId. CancelOrder also maps its cancel request id to the cancelled order, so a
        /// reply that carries the cancel id still resolves to the original order.
        /// </summary>
        private readonly SyncDictionary<long, Order> _orders = new SyncDictionary<long, Order>();
        /// <summary>
        /// Keyed by trade id. A trade id already present is not processed again by
        /// ProcessMyTradeForOrder.
        /// </summary>
        private readonly SyncDictionary<string, MyTrade> _myTrades = new SyncDictionary<string, MyTrade>();
        /// <summary>
        /// Keys for which a security search has been started. Repeated messages for the same
        /// unknown security therefore trigger only one OnSearchSecurities call, and keys are never
        /// removed here.
        /// </summary>
        private readonly SyncHashSet<TSecurityKey> _requestedSecurities = new SyncHashSet<TSecurityKey>();
        /// <summary>
        /// Messages waiting for a security key. OnSecurityProcessed replays them through OnProcess
        /// when the security is first created.
        /// </summary>
        private readonly Dictionary<TSecurityKey, List<TMessage>> _pendingBySecurity = new Dictionary<TSecurityKey, List<TMessage>>();
        /// <summary>
        /// Messages whose security is known but whose portfolio is not. The creating
        /// ProcessPortfolio overload replays them when the portfolio first appears.
        /// </summary>
        private readonly Dictionary<TPortfolioKey, List<TMessage>> _pendingByPortfolio = new Dictionary<TPortfolioKey, List<TMessage>>();
        /// <summary>
        /// Own-trade messages waiting for their order. The key is the formatted ExtId, or a prefix
        /// plus the exchange order id when ExtId is 0. RaiseOrder replays them when the order is
        /// reported as new.
        /// </summary>
        private readonly Dictionary<string, List<TMessage>> _pendingByOrder = new Dictionary<string, List<TMessage>>();
        /// <summary>
        /// Orders sent by RegisterOrder or ModifyOrder that have had no reply yet. Removing an
        /// order from this set makes its first report count as new, so NewOrders fires rather than
        /// OrderChanged.
        /// </summary>
        private readonly SyncHashSet<Order> _pendingOrders = new SyncHashSet<Order>();
        /// <summary>
        /// Per-security subscription bookkeeping. Add and Remove return the types that need a feed
        /// request, or None when there are none. Check gates incoming quotes, ticks and depth.
        /// </summary>
        private readonly SubscriptionCounter<Security> _subscriptions = new SubscriptionCounter<Security>();
        /// <summary>
        /// Maps each security to the filter of its outstanding resubscribe search. A null value
        /// marks a security whose search has come back.
        /// </summary>
        private readonly SyncDictionary<Security, SecurityFilter> _resubscribeFilters = new SyncDictionary<Security, SecurityFilter>();
        /// <summary>
        /// The last filter a successful search found each security with. ResubscribeMarketData
        /// reuses it to find the security again.
        /// </summary>
        private readonly Dictionary<Security, SecurityFilter> _securityFilters = new Dictionary<Security, SecurityFilter>();
        /// <summary>
        /// Reset on each Connect, and every outgoing trade is passed through it in RaiseTrade.
        /// </summary>
        private readonly TradeTimeStamper _orderRegisterTimer = new TradeTimeStamper();
        /// <summary>
        /// Maps the ExtId of an order being modified to its replacement, which waits until the
        /// original's cancel is reported.
        /// </summary>
        private readonly Dictionary<long, Order> _modifyOrders = new Dictionary<long, Order>();

        public IEntityFactory Factory
        {
            get => _factory;
            set => _factory = value;
        }

        /// <summary>
        /// Sets up the defaults: the built-in entity factory, a simple message queue, streaming on,
        /// server mode off and no reconnect after a first failed connection.
        /// </summary>
        protected BaseConnector(long initialId, bool allowDisconnectOnConnecting)
        {
            _allowDisconnectOnConnecting = allowDisconnectOnConnecting;
            _idGenerator = new IdGenerator(initialId);
            // The reconnect action is OnConnect, not Connect. A timed reconnect therefore does not
            // reset the connecting flags, the trade stamper or the position managers.
            _reconnectionTimer = new ReconnectionTimer(this, GetIsConnected, OnConnect);
            _averagePriceTimer = new ResettableTimer
            {
                Period = TimeSpan.FromMilliseconds(1500),
            };
            // The timer callback only enqueues the work, so UpdateAveragePrices runs through the
            // same queue as feed messages.
            _averagePriceTimer.Activated += () => Enqueue(UpdateAveragePrices);
            Factory = new DefaultEntityFactory();
            // Assigned through the property so the heartbeat handler and the logger parent are
            // attached.
            MessageQueue = new SimpleMessageQueue<TMessage>();
            MarketDataStreamEnabled = true;
            ServerMode = false;
            ReconnectOnFirstConnect = false;
        }

        public string DataPath
        {
            get => _dataPath;
            set => _dataPath = value;
        }

        public bool MarketDataStreamEnabled
        {
            get => _marketDataStreamEnabled;
            set => _marketDataStreamEnabled = value;
        }

        public IMessageQueue<TMessage> MessageQueue
        {
            get => _messageQueue;
            set
            {
                // Assigning the same queue again does nothing, so the heartbeat handler is never
                // attached twice.
                if (_messageQueue == value)
                    return;

                if (_messageQueue != null)
                {
                    // The old queue's logger parent is cleared only if this connector set itself
                    // as parent, so a parent set by other code is left alone.
                    if (_messageQueue.ParentLoggerSource == this)
                        _messageQueue.ParentLoggerSource = null;

                    _messageQueue.Heartbeat -= OnSendHeartbeat;
                }

                _messageQueue = value;

                if (_messageQueue == null)
                    return;

                _messageQueue.Heartbeat += OnSendHeartbeat;

                // The connector claims logger parentage only of a queue that has none.
                if (_messageQueue.ParentLoggerSource == null)
                    _messageQueue.ParentLoggerSource = this;
            }
        }

        protected IEnumerable<TSecurityPositionManager> PositionManagers => _positionManagers.Cache;

        public IEnumerable<Security> Securities => _securities.Cache;
        public IEnumerable<Portfolio> Portfolios => _portfolios.Cache;
        public IEnumerable<MyTrade> MyTrades => _myTrades.Cache;
        // Cancels map their own ids to the same order, so each order is listed once.
        public IEnumerable<Order> Orders => _orders.Cache.Distinct();
        public IEnumerable<Position> Positions => _positions.Cache;

        /// <summary>
        /// Changed here only by RaiseConnected and RaiseDisconnected, and subclasses may also set
        /// it.
        /// </summary>
        public bool IsConnected
        {
            get => _isConnected;
            protected set => _isConnected = value;
        }

        public bool IsConnecting => _isConnecting;
        public bool IsDisconnecting => _isDisconnecting;

        public ReconnectionTimer ReconnectionTimer => _reconnectionTimer;
        public bool ReconnectOnFirstConnect
        {
            get => _reconnectOnFirstConnect;
            set => _reconnectOnFirstConnect = value;
        }
        public bool ServerMode
        {
            get => _serverMode;
            set => _serverMode = value;
        }

        /// <summary>
        /// Passes straight through to the current queue, so it needs a non-null MessageQueue.
        /// </summary>
        public TimeSpan HeartbeatTimeout
        {
            get => MessageQueue.HeartbeatTimeout;
            set => MessageQueue.HeartbeatTimeout = value;
        }

        /// <summary>
        /// Runs on a background task started by Disconnect. Completion must be reported through
        /// OnDisconnected, which clears the flags, stops the queue and raises Disconnected.
        /// </summary>
        protected abstract void OnDisconnect();

        /// <summary>
        /// Handles one feed message. It is also called directly to replay parked messages, so it
        /// can run nested inside a Process call that has just created an entity.
        /// </summary>
        protected abstract void OnProcess(TMessage message);

        /// <summary>
        /// Returns once the connect task is started. Being connected is signalled later by the
        /// subclass calling OnConnected.
        /// </summary>
        public void Connect()
        {
            LoggerHelper.LogInfo(this, w.hx(1895770066));

            try
            {
                _isConnecting = true;
                _isDisconnecting = false;
                _orderRegisterTimer.Reset();
                // Position managers are rebuilt from fresh feed data after every connect. The
                // underlying Position objects in _positions are kept.
                ClearPositionManagers();
                // An exception inside OnConnect surfaces only through this continuation, which
                // clears the connecting flag and raises Error. The catch below covers only
                // failures in starting the task.
                System.Threading.Tasks.Task.Run(OnConnect).ContinueWith(t =>
                {
                    if (t.IsFaulted)
                        OnConnectError(t.Exception?.Flatten());
                });
            }
            catch (Exception excp)
            {
                OnConnectError(excp);
            }
        }

        /// <summary>
        /// The default connect only starts the queue with OnProcess as its handler. Overrides that
        /// open a connection should keep starting the queue.
        /// </summary>
        protected virtual void OnConnect()
        {
            MessageQueue.Start(this, OnProcess);
        }

        /// <summary>
        /// Called by the subclass once the link is up. It stops the reconnection timer whether this
        /// was a first connect or a reconnect.
        /// </summary>
        protected void OnConnected()
        {
            _isConnecting = false;
            _reconnectionTimer.Stop();

            // Read before RaiseConnected sets IsConnected. Resubscription then happens only on the
            // change from disconnected to connected, not when OnConnected is called again while
            // already connected.
            var wasConnected = IsConnected;

            RaiseConnected();

            if (wasConnected)
                return;

            ResubscribeMarketData();
        }

        /// <summary>
        /// Like Connect, it only starts OnDisconnect on a background task, and failures there are
        /// raised through Error by OnDisconnectError.
        /// </summary>
        public void Disconnect()
        {
            LoggerHelper.LogInfo(this, w.hx(1895770062));
            // The timer is stopped before the state check, so even a Disconnect that returns early
            // cancels a pending automatic reconnect.
            _reconnectionTimer.Stop();

            // Returns without doing anything when not connected, unless
            // _allowDisconnectOnConnecting is set and a connect is in progress. For example, with
            // the flag false and Connect still pending, the call is ignored.
            if (!IsConnected)
            {
                if (!_allowDisconnectOnConnecting || !_isConnecting)
                    return;
            }

            try
            {
                _isDisconnecting = true;
                System.Threading.Tasks.Task.Run(OnDisconnect).ContinueWith(t =>
                {
                    if (t.IsFaulted)
                        OnDisconnectError(t.Exception?.Flatten());
                });
            }
            catch (Exception excp)
            {
                OnDisconnectError(excp);
            }
        }

        /// <summary>
        /// Called by the subclass whenever the link goes down, whether the drop was requested or
        /// not.
        /// </summary>
        protected void OnDisconnected(bool reconnect)
        {
            // The timer is restarted in three cases: the subclass asks for it, the connection
            // dropped without a Disconnect call while ReconnectOnFirstConnect is set, or a
            // reconnect cycle is already running so a failed attempt keeps retrying.
            if (reconnect || (!_isDisconnecting && ReconnectOnFirstConnect) || _reconnectionTimer.IsReconnecting)
                _reconnectionTimer.Start();

            // Drops any resubscription still waiting for search results, so a late result cannot
            // send subscriptions over a link that is gone.
            _resubscribeFilters.Clear();
            _isDisconnecting = false;
            _isConnecting = false;
            MessageQueue.Stop(this);
            RaiseDisconnected();
        }

        /// <summary>
        /// With throw_ true, used by search and order calls, the exception is caught by the caller
        /// and reported as an error event. With false, used by subscribe and unsubscribe, the call
        /// is only logged and the subscription count already changed stays in place.
        /// </summary>
        private bool CheckConnected(string operation, bool throw_)
        {
            if (IsConnected)
                return true;

            var msg = operation + w.hx(1895770087);

            if (throw_)
                throw new InvalidOperationException(msg);
            else
                LoggerHelper.LogInfo(this, msg);
            
            return false;
        }

        private void OnConnectError(Exception excp)
        {
            _isConnecting = false;
            LoggerHelper.LogError(this, w.hx(1895769856), excp);
            RaiseError(excp);
        }

        private void OnDisconnectError(Exception excp)
        {
            _isDisconnecting = false;
            LoggerHelper.LogError(this, w.hx(1895769915), excp);
            RaiseError(excp);
        }

        /// <summary>
        /// Hands a message to the queue, which later passes it to OnProcess.
        /// </summary>
        protected void Enqueue(TMessage message)
        {
            if (message == null)
                throw new ArgumentNullException(nameof(message));

            MessageQueue.Enqueue(this, message);
        }
        
        /// <summary>
        /// Queues an action to run in line with feed messages. Average price updates and manual
        /// average price changes use it.
        /// </summary>
        protected void Enqueue(Action action)
        {
            if (action == null)
                throw new ArgumentNullException(nameof(action));

            MessageQueue.Enqueue(this, action);
        }
        
        /// <summary>
        /// Heartbeat hook attached to the queue's Heartbeat event. The default sends nothing.
        /// </summary>
        protected virtual void OnSendHeartbeat()
        {
        }

        private void ProcessWithSecurity(TSecurityKey securityId, TMessage message, Action<Security> processor)
        {
            var security = _securities.TryGetValue(securityId);

            if (security == null)
            {
                if (message != null && _requestedSecurities.Add(securityId))
                    OnSearchSecurities(securityId);
            }

            if (security != null)
                processor(security);
            else if (message != null)
                _pendingBySecurity.GetOrAdd(securityId, sv => new List<TMessage>()).Add(message);
        }

        /// <summary>
        /// The security is resolved first. If it is unknown, the message is parked under the
        /// security and a search is started once per key. If the security is known but the
        /// portfolio is not, the message is parked under the portfolio. A null message is dropped
        /// silently and starts no search.
        /// </summary>
        private void ProcessWithPortfolioAndSecurity(TPortfolioKey portfolioId, TSecurityKey securityId, TMessage message, Action<Portfolio, Security> processor)
        {
            var security = _securities.TryGetValue(securityId);

            if (security == null)
            {
                if (message != null && _requestedSecurities.Add(securityId))
                    OnSearchSecurities(securityId);
            }

            if (security != null)
            {
                var portfolio = _portfolios.TryGetValue(portfolioId);

                if (portfolio != null)
                {
                    processor(portfolio, security);
                }
                else if (message != null)
                {
                    _pendingByPortfolio.GetOrAdd(portfolioId, kv => new List<TMessage>()).Add(message);
                }
            }
            else if (message != null)
                _pendingBySecurity.GetOrAdd(securityId, sw => new List<TMessage>()).Add(message);
        }

        /// <summary>
        /// Returns null for an unknown key and never starts a search.
        /// </summary>
        protected Security GetSecurity(TSecurityKey securityId) => _securities.TryGetValue(securityId);

        /// <summary>
        /// The only overload that creates portfolios. isNew is true only when GetOrAdd ran the
        /// value factory, and the entity factory may hand back an existing Portfolio for the
        /// account.
        /// </summary>
        protected void ProcessPortfolio<T>(TPortfolioKey id, string accountId, T message, Action<T, Portfolio> update)
        {
            var isNew = false;
            var portfolio = _portfolios.GetOrAdd(id, c =>
            {
                isNew = true;
                return Factory.GetOrCreatePortfolio(accountId, _ => new Portfolio { AccountID = accountId });
            });

            // The update runs on every call, and the event goes out after it. A new portfolio
            // raises NewPortfolios, any other call raises PortfoliosChanged.
            update(message, portfolio);
            RaisePortfolio(portfolio, isNew);

            if (!isNew)
                return;

            // Parked messages are replayed only after NewPortfolios has been raised, so
            // subscribers learn of the portfolio before its orders and positions.
            var list = _pendingByPortfolio.TryGetAndRemove(id);

            if (list == null)
                return;

            LoggerHelper.LogInfo(this, w.hx(1895769933), list.Count, accountId);
                    
            foreach (var item in list)
                OnProcess(item);
        }

        /// <summary>
        /// Only updates a known portfolio. An unknown id is ignored, or throws when throwIfNotFound
        /// is set, and parked messages are not replayed.
        /// </summary>
        protected void ProcessPortfolio<T>(TPortfolioKey id, T message, Action<T, Portfolio> update, bool throwIfNotFound = false)
        {
            var portfolio = _portfolios.TryGetValue(id);

            if (portfolio == null)
            {
                if (throwIfNotFound)
                    throw new InvalidOperationException(string.Format(w.hx(1895769233), id));

                return;
            }

            update(message, portfolio);
            RaisePortfolio(portfolio, false);
        }

        /// <summary>
        /// The update gets the message, whether the manager is new, and the manager, and returns
        /// whether anything changed. Messages for an unknown portfolio or security wait through
        /// ProcessWithPortfolioAndSecurity.
        /// </summary>
        protected void ProcessPosition<T>(TPortfolioKey accountId, TSecurityKey securityId, TPlusLimits? tPlusLimit, T message, Func<T, bool, TSecurityPositionManager, bool> update) where T : TMessage
        {
            ProcessWithPortfolioAndSecurity(accountId, securityId, message, (p, s) =>
            {
                var positionManager = GetOrCreatePositionManager(p, s, tPlusLimit, out var isNew);
                var changed = update(message, isNew, positionManager);

                if (isNew)
                {
                    // A new manager first replays every own trade already held for this portfolio
                    // and security. A position first reported after its fills therefore still
                    // includes them.
                    var list = MyTrades.Where(i => i.Portfolio == p && i.Security == s).ToArray();

                    foreach (var trade in list)
                        positionManager.Process(trade);
                }

                // A new manager raises NewPositions. Otherwise PositionsChanged is raised only
                // when the update reported a change.
                if (isNew || changed)
                    RaisePosition(positionManager, isNew);

                // When the manager reports it needs level 1 data, a best bid/ask subscription is
                // requested for the security. That data then drives UpdatePositionsPnL.
                if (positionManager.GetIsNeedSubscribeLevel1())
                    SubscribeToMarketData(s, SubscriptionType.Best);
                
                CheckAveragePrice(positionManager);
            });
        }

        /// <summary>
        /// Same as the main overload for a position with no T+ limit.
        /// </summary>
        protected void ProcessPosition<T>(TPortfolioKey accountId, TSecurityKey securityId, T message, Func<T, bool, TSecurityPositionManager, bool> update) where T : TMessage => ProcessPosition(accountId, securityId, null, message, update);

        /// <summary>
        /// The only place securities are created. The update runs on every call, and only a new
        /// security raises NewSecurities and replays parked messages.
        /// </summary>
        protected void ProcessSecurity<T>(TSecurityKey id, string securityId, T message, Action<T, bool, Security> update)
        {
            var isNew = false;
            var security = _securities.GetOrAdd(id, c =>
            {
                isNew = true;
                return Factory.GetOrCreateSecurity(securityId, _ => new Security { SecurityId = securityId });
            });

            update(message, isNew, security);
            OnSecurityProcessed(id, security, isNew);
        }

        /// <summary>
        /// Runs the action only for a known security, and does nothing otherwise.
        /// </summary>
        protected void ProcessSecurity(TSecurityKey id, Action<Security> action)
        {
            var security = _securities.TryGetValue(id);

            if (security != null)
                action(security);
        }

        /// <summary>
        /// A quote for an unknown security is dropped, not parked.
        /// </summary>
        protected void ProcessBestBidAsk(TSecurityKey securityId, DateTime time, MarketDataType type, decimal price, decimal volume, string ecn = "")
        {
            var security = _securities.TryGetValue(securityId);

            if (security == null)
                return;

            ProcessBestBidAsk(security, time, type, price, volume, ecn);
        }

        protected void ProcessBestBidAsk(Security security, DateTime time, MarketDataType type, decimal price, decimal volume, string ecn = "")
        {
            // Without a Best subscription the quote is dropped entirely, so the security's prices
            // and position PnL are not updated either.
            if (!_subscriptions.Check(security, SubscriptionType.Best))
                return;

            // Only Bid and Ask are accepted. Any other type throws before any state changes.
            switch (type)
            {
                case MarketDataType.Bid: security.BestBidPrice = price; break;
                case MarketDataType.Ask: security.BestAskPrice = price; break;
                default:
                    throw new ArgumentOutOfRangeException(w.hx(1895769266));
            }

            // PnL runs before the streaming check, so positions follow the market even while
            // streaming is off.
            UpdatePositionsPnL(security, type, price);

            if (!MarketDataStreamEnabled)
                return;

            var depth = Factory.CreateMarketDepth();

            depth.Security = security;
            depth.Time = time;
            depth.Type = type;
            depth.ECN = ecn;
            depth.Price = price;
            depth.Volume = volume;
            _bestBidAskUpdates?.Invoke(depth);
        }

        /// <summary>
        /// Overwrites the depth's Security with the resolved one and drops the update for an
        /// unknown key.
        /// </summary>
        protected void ProcessBestBidAsk(TSecurityKey securityId, MarketDepth marketDepth)
        {
            var security = _securities.TryGetValue(securityId);

            if (security == null)
                return;

            marketDepth.Security = security;

            ProcessBestBidAsk(marketDepth);
        }

        /// <summary>
        /// The caller must have set marketDepth.Security. Gating and state updates match the
        /// price-based overload, and the same object is published.
        /// </summary>
        protected void ProcessBestBidAsk(MarketDepth marketDepth)
        {
            var security = marketDepth.Security;
            
            if (!_subscriptions.Check(security, SubscriptionType.Best))
                return;

            switch (marketDepth.Type)
            {
                case MarketDataType.Bid: security.BestBidPrice = marketDepth.Price; break;
                case MarketDataType.Ask: security.BestAskPrice = marketDepth.Price; break;
                default:
                    throw new ArgumentOutOfRangeException(w.hx(1895769255));
            }

            UpdatePositionsPnL(security, marketDepth.Type, marketDepth.Price);

            if (!MarketDataStreamEnabled)
                return;

            _bestBidAskUpdates?.Invoke(marketDepth);
        }

        protected void ProcessTick(TSecurityKey securityId, long id, DateTime time, TradeDirection direction, decimal price, decimal volume, string ecn = "", decimal openInterest = 0)
        {
            var security = _securities.TryGetValue(securityId);

            if (security == null)
                return;

            ProcessTick(security, id, time, direction, price, volume, ecn, openInterest);
        }

        /// <summary>
        /// Last trade price and volume are updated before any check, so they stay current with
        /// streaming off or without a Prints subscription. The streaming check comes before the
        /// subscription check.
        /// </summary>
        protected void ProcessTick(Security security, long id, DateTime time, TradeDirection direction, decimal price, decimal volume, string ecn = "", decimal openInterest = 0)
        {
            security.LastTradePrice = price;
            security.LastTradeVolume = volume;

            if (!MarketDataStreamEnabled)
                return;

            if (!_subscriptions.Check(security, SubscriptionType.Prints))
                return;

            var trade = Factory.CreateTrade();

            trade.Security = security;
            trade.Id = id;
            trade.ECN = ecn;
            trade.Time = time;
            trade.OrderDirection = direction;
            trade.Price = price;
            trade.Volume = volume;
            trade.OpenInterest = openInterest;
            
            // RaiseTrade may still fill in the direction from the current best bid and ask.
            RaiseTrade(trade);
        }

        protected void ProcessTick(TSecurityKey securityId, Trade trade)
        {
            var security = _securities.TryGetValue(securityId);

            if (security == null)
                return;

            ProcessTick(security, trade);
        }
        
        protected void ProcessTick(Security security, Trade trade)
        {
            trade.Security = security;
            ProcessTick(trade);
        }

        /// <summary>
        /// Unlike the price-based overload, this path does not update the security's last trade
        /// price or volume.
        /// </summary>
        protected void ProcessTick(Trade trade)
        {
            if (!MarketDataStreamEnabled)
                return;

            if (!_subscriptions.Check(trade.Security, SubscriptionType.Prints))
                return;
            
            RaiseTrade(trade);
        }

        protected void ProcessMarketDepths(TSecurityKey securityId, Func<Security, ICollection<MarketDepth>> action)
        {
            var security = _securities.TryGetValue(securityId);

            if (security == null)
                return;

            ProcessMarketDepths(security, action);
        }

        /// <summary>
        /// The action that builds the depth list runs only with a Quotes subscription. An empty
        /// list is never published, and streaming off suppresses the event after the list is built.
        /// </summary>
        protected void ProcessMarketDepths(Security security, Func<Security, ICollection<MarketDepth>> action)
        {
            if (security == null)
                throw new ArgumentNullException(nameof(security));

            if (!_subscriptions.Check(security, SubscriptionType.Quotes))
                return;

            var depths = action(security);

            if (depths.Count > 0)
            {
                if (MarketDataStreamEnabled)
                    _marketDepthsUpdate?.Invoke(depths);
            }
        }

        /// <summary>
        /// Creates the order on first sight. isNew means new to this connector, and isCreated means
        /// the entity factory built a fresh Order rather than returning one it already held.
        /// </summary>
        protected void ProcessOrder<T>(TPortfolioKey accountId, TSecurityKey securityId, long extId, T message, Action<T, bool, Order> update) where T : TMessage
        {
            ProcessWithPortfolioAndSecurity(accountId, securityId, message, (p, s) =>
                {
                    var isNew = false;
                    var isCreated = false;
                    var order = _orders.GetOrAdd(extId, _ =>
                    {
                        isNew = true;
                        return Factory.GetOrCreateOrder(extId, _1 =>
                        {
                            isCreated = true;
                            return new Order { ExtId = extId, Portfolio = p, Security = s };
                        });
                    });

                    // isCreated is false both for an order already in _orders and for one the
                    // factory returned. In server mode such an order that is already Done or
                    // Failed is left unchanged, and no event is raised.
                    if (ServerMode && !isCreated && (order.State == OrderStates.Done || order.State == OrderStates.Failed))
                        return;

                    update(message, isNew, order);
                    // The first report after RegisterOrder or ModifyOrder removes the order from
                    // _pendingOrders, so it is published through NewOrders rather than
                    // OrderChanged.
                    RaiseOrder(order, null, isNew || _pendingOrders.Remove(order));
                });
        }

        /// <summary>
        /// The update decides the event. Null raises nothing, true forces NewOrders, and false
        /// raises OrderChanged unless the order was still waiting on its registration.
        /// </summary>
        protected void ProcessOrder<T>(TPortfolioKey accountId, TSecurityKey securityId, long extId, T message, Func<T, bool, Order, bool?> update) where T : TMessage
        {
            ProcessWithPortfolioAndSecurity(accountId, securityId, message, (p, s) =>
                {
                    var isNew = false;
                    var isCreated = false;
                    var order = _orders.GetOrAdd(extId, _ =>
                    {
                        isNew = true;
                        return Factory.GetOrCreateOrder(extId, _1 =>
                        {
                            isCreated = true;
                            return new Order { ExtId = extId, Portfolio = p, Security = s };
                        });
                    });

                    if (ServerMode && !isCreated && (order.State == OrderStates.Done || order.State == OrderStates.Failed))
                        return;

                    var result = update(message, isNew, order);

                    if (result != null)
                        RaiseOrder(order, null, result.Value || _pendingOrders.Remove(order));
                });
        }

        /// <summary>
        /// For replies that carry only an ExtId. An unknown ExtId throws instead of waiting.
        /// </summary>
        protected void ProcessOrder<T>(long extId, T message, Action<T, Order> update) where T : TMessage
        {
            var order = _orders.TryGetValue(extId);

            if (order == null)
                throw new InvalidOperationException(string.Format(w.hx(1895769297), extId));

            update(message, order);
            RaiseOrder(order, null, _pendingOrders.Remove(order));
        }

        /// <summary>
        /// Creates the order if the error arrives before any other report for it, so the failure
        /// can still be published.
        /// </summary>
        protected void ProcessOrderError<T>(TPortfolioKey accountId, TSecurityKey securityId, long extId, T message, string error) where T : TMessage
        {
            ProcessWithPortfolioAndSecurity(accountId, securityId, message, (p, s) =>
            {
                var isNew = false;
                var order = _orders.GetOrAdd(extId, _ =>
                {
                    isNew = true;
                    return Factory.GetOrCreateOrder(extId, x => new Order() { ExtId = extId, Portfolio = p, Security = s });
                });

                ProcessOrderError(order, error, isNew);
            });
        }

        /// <summary>
        /// The order is marked Failed only when it is new or was waiting on its registration. An
        /// error on an order already live is passed on as not new, and RaiseOrder then treats it as
        /// a failed cancel.
        /// </summary>
        protected void ProcessOrderError(Order order, string error, bool isNew)
        {
            var removed = _pendingOrders.Remove(order);

            if (isNew || removed)
                order.State = OrderStates.Failed;

            RaiseOrder(order, error, isNew || removed);
        }

        /// <summary>
        /// An unknown ExtId is only logged as a warning.
        /// </summary>
        protected void ProcessOrderError(long extId, string error, bool isNew)
        {
            var order = _orders.TryGetValue(extId);

            if (order != null)
                ProcessOrderError(order, error, isNew);
            else
                LoggerHelper.LogWarn(this, w.hx(1895769334), extId, error);
        }
        
        /// <summary>
        /// Treats the error as belonging to an order that is already known.
        /// </summary>
        protected void ProcessOrderError(long extId, string error) => ProcessOrderError(extId, error, false);

        /// <summary>
        /// An unknown ExtId is logged as a warning and the action is skipped.
        /// </summary>
        protected void ProcessOrder(long extId, Action<Order> process)
        {
            var order = _orders.TryGetValue(extId);

            if (order != null)
                process(order);
            else
                LoggerHelper.LogWarn(this, w.hx(1895769297), extId);
        }

        /// <summary>
        /// The order is looked up by ExtId first, then by exchange order id with a linear scan of
        /// all orders. If neither matches, the message is parked under the ExtId key, or under the
        /// exchange-id key when ExtId is 0.
        /// </summary>
        protected void ProcessMyTrade<T>(TPortfolioKey accountId, TSecurityKey securityId, long extId, string orderId, string tradeId, T message, Action<T, MyTrade> update) where T : TMessage
        {
            ProcessWithPortfolioAndSecurity(accountId, securityId, message, (p, s) =>
            {
                var order = _orders.TryGetValue(extId);

                if (order == null)
                    order = _orders.Values.FirstOrDefault(o => o.Id == orderId);

                if (order != null)
                {
                    ProcessMyTradeForOrder(order, tradeId, message, update);
                    return;
                }

                if (extId != 0)
                    _pendingByOrder.GetOrAdd(string.Format(w.hx(1895770042), extId)).Add(message);
                else
                    _pendingByOrder.GetOrAdd(w.hx(1895770028) + orderId).Add(message);
            });
        }

        /// <summary>
        /// Matches only by ExtId, and an unknown ExtId always parks the message under the ExtId
        /// key.
        /// </summary>
        protected void ProcessMyTrade<T>(long extId, string tradeId, T message, Action<T, MyTrade> update) where T : TMessage
        {
            var order = _orders.TryGetValue(extId);

            if (order != null)
                ProcessMyTradeForOrder(order, tradeId, message, update);
            else
                _pendingByOrder.GetOrAdd(string.Format(w.hx(1895770042), extId)).Add(message);
        }

        /// <summary>
        /// Removes the portfolio's orders, own trades, unanswered registrations and pending
        /// replacements. The portfolio itself, its positions and its position managers stay.
        /// </summary>
        protected void ClearDataForPortfolio(Portfolio portfolio)
        {
            foreach (var item in _orders.Where(i => i.Value.Portfolio == portfolio).ToArray())
                _orders.Remove(item.Key);

            foreach (var item in _myTrades.Where(i => i.Value.Portfolio == portfolio).ToArray())
                _myTrades.Remove(item.Key);

            _pendingOrders.RemoveWhere(c => c.Portfolio == portfolio);

            foreach (var item in _modifyOrders.Where(i => i.Value.Portfolio == portfolio).ToArray())
                _modifyOrders.Remove(item.Key);
        }

        /// <summary>
        /// Any connector that calls ProcessPosition must override this. The default throws from
        /// inside the position manager GetOrAdd.
        /// </summary>
        protected virtual TSecurityPositionManager CreatePositionManager(Position position) => throw new NotSupportedException();

        /// <summary>
        /// Hook called after a position's PnL changes through a quote or an own trade, before
        /// PositionsChanged is raised.
        /// </summary>
        protected virtual void PositionPnLChanged(Position position)
        {
        }

        /// <summary>
        /// Does nothing when already connected, so Connected is raised once per transition.
        /// </summary>
        protected void RaiseConnected()
        {
            if (IsConnected)
                return;

            LoggerHelper.LogInfo(this, w.hx(1895769322));
            IsConnected = true;
            _connected?.Invoke();
        }

        /// <summary>
        /// Does nothing when already disconnected, so Disconnected is raised once per transition.
        /// </summary>
        protected void RaiseDisconnected()
        {
            if (!IsConnected)
                return;

            LoggerHelper.LogInfo(this, w.hx(1895769113));
            IsConnected = false;
            _disconnected?.Invoke();
        }

        /// <summary>
        /// A new manager raises NewPositions. Otherwise PositionsChanged is always raised, and the
        /// change is logged only when the manager reports one.
        /// </summary>
        protected void RaisePosition(TSecurityPositionManager posManager, bool isNew)
        {
            var position = posManager.Position;

            if (isNew)
            {
                LoggerHelper.LogInfo(this, w.hx(1895769141), position);
                _newPositions?.Invoke(new[] { position });
            }
            else
            {
                if (posManager.GetIsChanged())
                    LoggerHelper.LogInfo(this, w.hx(1895769129), position);

                _positionsChanged?.Invoke(new[] { position });
            }
        }

        /// <summary>
        /// Four paths. A new order with no error raises NewOrders and replays parked trades, and a
        /// known order raises OrderChanged and may release a pending replacement. With an error, a
        /// new order raises OrdersRegisterFailed, while a known one raises OrdersCancelFailed and
        /// fails its pending replacement.
        /// </summary>
        protected void RaiseOrder(Order order, string error, bool isNew)
        {
            if (error == null)
            {
                if (isNew)
                {
                    LoggerHelper.LogInfo(this, w.hx(1895769165), order);
                    _newOrders?.Invoke(new[] { order });
                    
                    // The ExtId key is tried first, then the exchange-id key, and only the first
                    // list found is replayed.
                    var list = _pendingByOrder.TryGetAndRemove(string.Format(w.hx(1895770042), order.ExtId)) ?? _pendingByOrder.TryGetAndRemove(w.hx(1895770028) + order.Id);

                    if (list == null)
                        return;

                    LoggerHelper.LogInfo(this, w.hx(1895769185), list.Count, order.Id, order.ExtId);

                    list.ForEach(OnProcess);
                }
                else
                {
                    LoggerHelper.LogInfo(this, w.hx(1895769531), order);
                    _orderChanged?.Invoke(order);
                    // Runs after every OrderChanged, so a replacement waiting in _modifyOrders is
                    // sent as soon as the original is no longer Active.
                    RegisterPendingModifyOrder(order);
                }
            }
            else
            {
                LoggerHelper.LogInfo(this, w.hx(1895769554), order, error, isNew ? w.hx(1895769569) : w.hx(1895769598));

                if (!isNew)
                {
                    _ordersCancelFailed?.Invoke(error, order);
                    FailPendingModifyOrder(order, error);
                }
                else
                    _ordersRegisterFailed?.Invoke(error, order);
            }
        }

        /// <summary>
        /// The securities are materialised once, so the public event and the internal
        /// resubscription handler see the same array.
        /// </summary>
        protected void RaiseSearchSecuritiesResult(SecurityFilter filter, Exception error, IEnumerable<Security> securities)
        {
            var list = securities.CastToArray();

            _searchSecuritiesResult?.Invoke(filter, error, list);
            OnSearchSecuritiesResult(filter, error, list);
        }

        /// <summary>
        /// A failed registration removes its subscription count, so it is not requested again by
        /// ResubscribeMarketData.
        /// </summary>
        protected void RaiseRegisterSecurityResult(Security security, SubscriptionType subscriptionType, Exception error)
        {
            if (error != null)
                _subscriptions.Remove(security, subscriptionType);

            _registerSecurityResult?.Invoke(security, error);
        }

        protected void RaiseSubscribeMarketDataResult(IEnumerable<Security> securities, Exception error)
        {
            _subscribeMarketDataResult?.Invoke(securities, error);
        }

        protected void RaiseUnsubscribeMarketDataResult(IEnumerable<Security> securities, Exception error)
        {
            _unsubscribeMarketDataResult?.Invoke(securities, error);
        }

        /// <summary>
        /// Unlike ProcessMarketDepths, this publishes without a subscription check and without
        /// skipping an empty batch.
        /// </summary>
        protected void RaiseMarketDepthsUpdate(IEnumerable<MarketDepth> depths)
        {
            if (!MarketDataStreamEnabled)
                return;

            _marketDepthsUpdate?.Invoke(depths);
        }

        protected void RaiseError(Exception excp)
        {
            _error?.Invoke(excp);
        }

        protected void RaiseNews(News news)
        {
            LoggerHelper.LogInfo(this, w.hx(1895769362), news);
            _newNews?.Invoke(news);
        }

        protected void RaiseSecurityChanged(Security security)
        {
            _securityChanged?.Invoke(security);
        }
        
        /// <summary>
        /// Overridable route through which register, modify and cancel failures reach RaiseOrder.
        /// </summary>
        protected virtual void RaiseOrderError(Order order, string error, bool isNew)
        {
            RaiseOrder(order, error, isNew);
        }

        /// <summary>
        /// Runs after every ProcessSecurity&lt;T&gt; call but acts only for a new security. It
        /// raises NewSecurities and then replays messages parked under its key.
        /// </summary>
        private void OnSecurityProcessed(TSecurityKey securityId, Security security, bool isNew)
        {
            if (!isNew)
                return;

            LoggerHelper.LogDebug(this, w.hx(1895769357), security);
            _newSecurities?.Invoke(new[] { security });

            var list = _pendingBySecurity.TryGetAndRemove(securityId);

            if (list == null)
                return;

            LoggerHelper.LogInfo(this, w.hx(1895769933), list.Count, security.Code);

            foreach (var item in list)
                OnProcess(item);
        }

        /// <summary>
        /// NewPortfolios for a first sighting, PortfoliosChanged for any later update.
        /// </summary>
        private void RaisePortfolio(Portfolio portfolio, bool isNew)
        {
            if (isNew)
            {
                LoggerHelper.LogInfo(this, w.hx(1895769377), portfolio);
                _newPortfolios?.Invoke(new[] { portfolio });
            }
            else
            {
                LoggerHelper.LogDebug(this, w.hx(1895769412), portfolio);
                _portfoliosChanged?.Invoke(new[] { portfolio });
            }
        }

        private void RaiseTrade(Trade trade)
        {
            // A tick without a direction is classified against the quote: at or above the ask
            // counts as a buy, at or below the bid as a sell. Anything in between, or a side with
            // no quote yet, stays Between.
            if (trade.OrderDirection == TradeDirection.Between)
            {
                // With bid 10.40 and ask 10.50, a print at 10.50 becomes Buy, one at 10.40 becomes
                // Sell, and one at 10.45 stays Between. A zero price on either side is treated as
                // no quote, and that side's test is skipped.
                if (trade.Security.BestAskPrice != 0 && trade.Price >= trade.Security.BestAskPrice)
                    trade.OrderDirection = TradeDirection.Buy;
                else if (trade.Security.BestBidPrice != 0 && trade.Price <= trade.Security.BestBidPrice)
                    trade.OrderDirection = TradeDirection.Sell;
            }

            // Every trade is stamped before subscribers see it.
            _orderRegisterTimer.StampTrade(trade);
            
            _newTrades?.Invoke(new[] { trade });
        }

        /// <summary>
        /// Only a null filter throws. When not connected, the failure comes back through
        /// SearchSecuritiesResult with an empty list.
        /// </summary>
        public void SearchSecurities(SecurityFilter filter)
        {
            if (filter == null)
                throw new ArgumentNullException(nameof(filter));

            try
            {
                CheckConnected(w.hx(1895769452), true);
                LoggerHelper.LogInfo(this, w.hx(1895768708), filter);
                OnSearchSecurities(filter);
            }
            catch (Exception excp)
            {
                RaiseSearchSecuritiesResult(filter, excp, Enumerable.Empty<Security>());
            }
        }

        protected abstract void OnSearchSecurities(SecurityFilter filter);
        protected abstract void OnSearchSecurities(TSecurityKey securityId);

        /// <summary>
        /// Each security is added to the counter, and securities are then grouped by the types that
        /// still need a feed request, so each distinct combination becomes one call. For example, A
        /// needing Best and B needing Best and Prints give two groups.
        /// </summary>
        public void SubscribeToMarketData(IEnumerable<Security> securities, SubscriptionType subscriptionTypes)
        {
            if (securities == null)
                throw new ArgumentNullException(nameof(securities));

            if (ServerMode)
                return;

            var optionalGroups = new Dictionary<SubscriptionType, List<Security>>();

            foreach (var security in securities)
            {
                var optionalTypes = _subscriptions.Add(security, subscriptionTypes);

                if (optionalTypes == SubscriptionType.None)
                    continue;

                optionalGroups.GetOrAdd(optionalTypes).Add(security);
            }

            foreach (var kv in optionalGroups)
            {
                LoggerHelper.LogInfo(this, w.hx(1895768743), kv.Value.Join(w.hx(1895768792)), kv.Key);

                try
                {
                    // When offline, the subscription stays counted but is not sent.
                    // ResubscribeMarketData sends it after the next connect.
                    if (CheckConnected(w.hx(1895768783), false))
                        OnSubscribeMarketData(kv.Value, kv.Key);
                }
                catch (Exception excp)
                {
                    LoggerHelper.LogError(this, string.Format(w.hx(1895769632), kv.Key), excp);
                    RaiseSubscribeMarketDataResult(kv.Value, excp);
                }
            }
        }

        /// <summary>
        /// The default fans a batch out to one call per security. Override it if the feed accepts
        /// batches.
        /// </summary>
        protected virtual void OnSubscribeMarketData(IEnumerable<Security> securities, SubscriptionType subscription)
        {
            foreach (var security in securities)
                OnSubscribeMarketData(security, subscription);
        }

        /// <summary>
        /// Same counting and offline handling as the batch overload, for one security.
        /// </summary>
        public void SubscribeToMarketData(Security security, SubscriptionType subscriptionTypes)
        {
            if (security == null)
                throw new ArgumentNullException(nameof(security));

            if (ServerMode)
                return;

            var optionalTypes = _subscriptions.Add(security, subscriptionTypes);

            if (optionalTypes == SubscriptionType.None)
                return;

            LoggerHelper.LogInfo(this, w.hx(1895768743), security, optionalTypes);

            try
            {
                if (CheckConnected(w.hx(1895768783), false))
                    OnSubscribeMarketData(security, optionalTypes);
            }
            catch (Exception excp)
            {
                LoggerHelper.LogError(this, string.Format(w.hx(1895769632), optionalTypes), excp);
                RaiseSubscribeMarketDataResult(new[] { security }, excp);
            }
        }

        protected abstract void OnSubscribeMarketData(Security security, SubscriptionType subscriptionTypes);

        /// <summary>
        /// Mirrors the batch subscribe. Only types whose count drops so that the feed must be told
        /// are sent, and failures are raised without being logged.
        /// </summary>
        public void UnsubscribeFromMarketData(IEnumerable<Security> securities, SubscriptionType subscriptionTypes)
        {
            if (securities == null)
                throw new ArgumentNullException(nameof(securities));

            if (ServerMode)
                return;

            var optionalGroups = new Dictionary<SubscriptionType, List<Security>>();

            foreach (var security in securities)
            {
                var optionalTypes = _subscriptions.Remove(security, subscriptionTypes);

                if (optionalTypes == SubscriptionType.None)
                    continue;

                optionalGroups.GetOrAdd(optionalTypes).Add(security);
            }

            foreach (var kv in optionalGroups)
            {
                LoggerHelper.LogInfo(this, w.hx(1895768605), kv.Value.Join(w.hx(1895768792)), kv.Key);

                try
                {
                    if (CheckConnected(w.hx(1895768635), false))
                        OnUnsubscribeFromMarketData(kv.Value, kv.Key);
                }
                catch (Exception excp)
                {
                    RaiseUnsubscribeMarketDataResult(kv.Value, excp);
                }
            }
        }

        /// <summary>
        /// The default fans a batch out to one call per security.
        /// </summary>
        protected virtual void OnUnsubscribeFromMarketData(IEnumerable<Security> securities, SubscriptionType subscription)
        {
            foreach (var security in securities)
                OnUnsubscribeMarketData(security, subscription);
        }

        /// <summary>
        /// Single-security form of the batch unsubscribe.
        /// </summary>
        public void UnsubscribeFromMarketData(Security security, SubscriptionType subscriptionTypes)
        {
            if (security == null)
                throw new ArgumentNullException(nameof(security));

            if (ServerMode)
                return;

            var optionalTypes = _subscriptions.Remove(security, subscriptionTypes);

            if (optionalTypes == SubscriptionType.None)
                return;

            LoggerHelper.LogInfo(this, w.hx(1895768605), security, optionalTypes);

            try
            {
                if (CheckConnected(w.hx(1895768635), false))
                    OnUnsubscribeMarketData(security, optionalTypes);
            }
            catch (Exception excp)
            {
                RaiseUnsubscribeMarketDataResult(new[] { security }, excp);
            }
        }

        protected abstract void OnUnsubscribeMarketData(Security security, SubscriptionType subscriptionTypes);

        /// <summary>
        /// Runs on each transition to connected. It re-finds every counted security, using the
        /// filter that last found it or one built from its code, exchange and id.
        /// OnSearchSecuritiesResult sends the subscriptions once every search has answered.
        /// </summary>
        private void ResubscribeMarketData()
        {
            var keys = _subscriptions.GetKeys();

            if (keys.Length == 0)
                return;

            LoggerHelper.LogInfo(this, w.hx(1895768642), keys.Select(c => c.SecurityId).Join(w.hx(1895768792)));

            foreach (var security in keys.OrderBy(c => c.IsinId))
            {
                var filter = _securityFilters.TryGetValue(security);

                if (filter == null)
                {
                    filter = new SecurityFilter
                    {
                        Code = security.Code,
                        Exchange = security.Exchange,
                        Id = security.SecurityId,
                    };
                }

                _resubscribeFilters.Add(security, filter);
            }

            // Searches start only after every filter is in the map. A result arriving early
            // therefore cannot see a partly filled map and subscribe too soon.
            foreach (var filter in _resubscribeFilters.Cache)
                OnSearchSecurities(filter);
        }

        /// <summary>
        /// The keys are taken and the map is cleared under one lock, so two results arriving
        /// together cannot both send the subscriptions.
        /// </summary>
        private void SubscribeResolvedSecurities()
        {
            Security[] securities;

            lock (_resubscribeFilters.SyncRoot)
            {
                securities = _resubscribeFilters.Keys.ToArray();
                _resubscribeFilters.Clear();
            }

            // Get groups the securities by their counted subscription types, and each group goes
            // to the feed as one batch.
            foreach (var kv in _subscriptions.Get(securities))
            {
                LoggerHelper.LogInfo(this, w.hx(1895768677), kv.Value.Select(security => security.SecurityId).Join(w.hx(1895768792)), kv.Key);
                OnSubscribeMarketData(kv.Value, kv.Key);
            }
        }

        /// <summary>
        /// Handles every search result, whether from SearchSecurities or from a resubscription.
        /// </summary>
        private void OnSearchSecuritiesResult(SecurityFilter filter, Exception error, IEnumerable<Security> securities)
        {
            if (error == null)
            {
                foreach (var security in securities)
                {
                    // Remembers the filter that found the security, for the next resubscription.
                    _securityFilters[security] = filter;

                    lock (_resubscribeFilters.SyncRoot)
                    {
                        // Only securities waiting on a resubscription are marked resolved. Others
                        // a search returns are not added.
                        if (_resubscribeFilters.ContainsKey(security))
                            _resubscribeFilters[security] = null;
                    }
                }
            }
            else
            {
                // A failed search removes every entry searched with that filter, so those
                // securities are not resubscribed and do not hold up the rest.
                lock (_resubscribeFilters.SyncRoot)
                    _resubscribeFilters.RemoveWhere(kv => kv.Value == filter);
            }

            // Fires when entries remain and all are resolved. For example, with A, B and C
            // outstanding, A and B found and C's search failed, C is removed and A and B are
            // subscribed.
            if (_resubscribeFilters.Any() && _resubscribeFilters.All(r => r.Value == null))
                SubscribeResolvedSecurities();
        }

        public IEnumerable<string> GetRoutes(Security security)
        {
            if (security == null)
                throw new ArgumentNullException(nameof(security));

            return OnGetRoutes(security);
        }

        /// <summary>
        /// By default a connector reports no routes.
        /// </summary>
        protected virtual IEnumerable<string> OnGetRoutes(Security security) => Enumerable.Empty<string>();

        public IEnumerable<Portfolio> GetPortfolios(Security security)
        {
            if (security == null)
                throw new ArgumentNullException(nameof(security));
			
            return OnGetPortfolios(security);
        }

        /// <summary>
        /// By default every known portfolio is offered for every security.
        /// </summary>
        protected virtual IEnumerable<Portfolio> OnGetPortfolios(Security security)
        {
            return Portfolios;
        }

        /// <summary>
        /// Also returns the cancelled order when given a cancel request id.
        /// </summary>
        public Order TryGetOrder(long extId) => _orders.TryGetValue(extId);

        /// <summary>
        /// Failures, including not being connected or failing validation, are reported through
        /// OrdersRegisterFailed and not thrown. Only a null order throws.
        /// </summary>
        public void RegisterOrder(Order order)
        {
            if (order == null)
                throw new ArgumentNullException(nameof(order));

            // The caller may give either quantity. With QuantityToFill 0 and Unfilled 5, both end
            // up as 5, and with QuantityToFill 5 and Unfilled 0, Unfilled is filled in after
            // validation.
            if (order.QuantityToFill == 0)
                order.QuantityToFill = order.Unfilled;

            try
            {
                CheckConnected(w.hx(1895769002), true);
                ValidateOrder(order, false);

                if (order.Unfilled == 0)
                    order.Unfilled = order.QuantityToFill;

                // In server mode the caller's ExtId is kept. Otherwise a fresh one is drawn, which
                // is why validation requires ExtId 0 outside server mode.
                if (!ServerMode)
                    order.ExtId = _idGenerator.GetLong();
                
                LoggerHelper.LogInfo(this, w.hx(1895769029), order);
                // The order is marked pending and stored before it is sent, so a reply arriving
                // while OnRegisterOrder runs is matched and treated as new.
                _pendingOrders.Add(order);
                _orders.GetOrAdd(order.ExtId, c => order);
                OnRegisterOrder(order);
            }
            catch (Exception excp)
            {
                RaiseOrderError(order, excp.Message, true);
            }
        }

        /// <summary>
        /// Delegates to OnRegisterOrders, whose default registers orders one by one with errors
        /// reported per order.
        /// </summary>
        public void RegisterOrders(IEnumerable<Order> orders)
        {
            if (orders == null)
                throw new ArgumentNullException(nameof(orders));

            OnRegisterOrders(orders);
        }

        /// <summary>
        /// The original must be Active and not a market order. The replacement is reset, validated
        /// as a new order, given its own ExtId and tracked as pending. Failures are reported
        /// against the replacement as a register failure.
        /// </summary>
        public void ModifyOrder(Order order, Order neworder)
        {
            if (order == null)
                throw new ArgumentNullException(nameof(order));

            if (neworder == null)
                throw new ArgumentNullException(nameof(neworder));

            try
            {
                if (order.State != OrderStates.Active)
                    throw new InvalidOperationException(string.Format(w.hx(1895768858), order.ExtId, order.State));

                if (order.Type == OrderTypes.Market)
                    throw new InvalidOperationException(string.Format(w.hx(1895768877), order.ExtId));

                CheckConnected(w.hx(1895768944), true);
                // Runs before validation, so a replacement copied from the original passes the
                // checks for no exchange id and no ExtId.
                ResetOrder(neworder);

                ValidateOrder(order, true);
                ValidateOrder(neworder, false);

                if (neworder.Unfilled == 0)
                    neworder.Unfilled = neworder.QuantityToFill;

                if (!ServerMode)
                    neworder.ExtId = _idGenerator.GetLong();

                LoggerHelper.LogInfo(this, w.hx(1895768941), order);
                _pendingOrders.Add(neworder);
                _orders.GetOrAdd(neworder.ExtId, c => neworder);
                OnModifyOrder(order, neworder);
            }
            catch (Exception excp)
            {
                RaiseOrderError(neworder, excp.Message, true);
            }
        }

        /// <summary>
        /// The cancel request gets its own ExtId, mapped to the same order in _orders. Failures,
        /// including not being connected, come back through OrdersCancelFailed.
        /// </summary>
        public void CancelOrder(Order order)
        {
            if (order == null)
                throw new ArgumentNullException(nameof(order));

            try
            {
                CheckConnected(w.hx(1895768202), true);
                ValidateOrder(order, true);
                var extId = _idGenerator.GetLong();
                LoggerHelper.LogInfo(this, w.hx(1895768231), order);
                _orders.Add(extId, order);
                OnCancelOrder(order, extId);
            }
            catch (Exception excp)
            {
                RaiseOrderError(order, excp.Message, false);
            }
        }

        /// <summary>
        /// Overridable for feeds that accept batch registration.
        /// </summary>
        protected virtual void OnRegisterOrders(IEnumerable<Order> orders)
        {
            foreach (var order in orders)
                RegisterOrder(order);
        }

        protected abstract void OnRegisterOrder(Order order);

        /// <summary>
        /// Default modify is cancel then register. TryAdd allows one pending replacement per order,
        /// so a second modify before the cancel completes raises a cancel failure on the original.
        /// </summary>
        protected virtual void OnModifyOrder(Order order, Order newOrder)
        {
            try
            {
                LoggerHelper.LogInfo(this, w.hx(1895768287), order.ExtId);

                if (_modifyOrders.TryAdd(order.ExtId, newOrder))
                {
                    var extId = _idGenerator.GetLong();
                    LoggerHelper.LogInfo(this, w.hx(1895768231), order);
                    _orders.Add(extId, order);
                    OnCancelOrder(order, extId);
                }
                else
                    throw new InvalidOperationException(string.Format(w.hx(1895768318), order.ExtId));
            }
            catch (Exception excp)
            {
                RaiseOrderError(order, excp.Message, false);
            }
        }

        protected abstract void OnCancelOrder(Order order, long extId);

        /// <summary>
        /// Clears exchange-assigned data so the order can be sent as new. The ExtId is cleared too,
        /// except in server mode.
        /// </summary>
        private void ResetOrder(Order order)
        {
            if (!ServerMode)
                order.ExtId = 0;

            order.Id = string.Empty;
            order.State = OrderStates.None;
            order.Time = DateTime.MinValue;
            order.Unfilled = 0;
        }

        /// <summary>
        /// checkId true is for orders already at the exchange, which need an exchange id and state
        /// Active. False is for orders about to be sent, which must have no exchange id and,
        /// outside server mode, ExtId 0. Security and portfolio are always required.
        /// </summary>
        private void ValidateOrder(Order order, bool checkId)
        {
            if (order.Security == null)
                throw new InvalidOperationException(string.Format(w.hx(1895768089), order.ExtId));

            if (order.Portfolio == null)
                throw new InvalidOperationException(string.Format(w.hx(1895768109), order.ExtId));

            if (checkId)
            {
                if (order.Id.IsNullOrEmpty() || order.Id == w.hx(1895768176))
                    throw new InvalidOperationException(string.Format(w.hx(1895768184), order.ExtId));

                if (order.State != OrderStates.Active)
                    throw new InvalidOperationException(string.Format(w.hx(1895768858), order.ExtId, order.State));
            }
            else
            {
                if (order.ExtId != 0 && !ServerMode)
                    throw new InvalidOperationException(string.Format(w.hx(1895768450), order.ExtId));

                if (!order.Id.IsNullOrEmpty())
                    throw new InvalidOperationException(string.Format(w.hx(1895768543), order.ExtId));
            }
        }

        /// <summary>
        /// Nothing happens while the original is still Active, meaning its cancel is not done. Any
        /// other state releases the replacement.
        /// </summary>
        private void RegisterPendingModifyOrder(Order order)
        {
            var orderId = order.ExtId;

            if (order.State == OrderStates.Active)
                return;

            var modifyOrder = _modifyOrders.TryGetAndRemove(orderId);

            if (modifyOrder == null)
                return;

            try
            {
                // The replacement takes the quantity left on the cancelled order. For example, 10
                // ordered and 4 filled gives 6 to refill, all of it still unfilled.
                modifyOrder.QuantityToFill = order.Unfilled;
                modifyOrder.Unfilled = order.Unfilled;
                LoggerHelper.LogInfo(this, w.hx(1895768549), modifyOrder, orderId);
                // The replacement goes straight to OnRegisterOrder, skipping RegisterOrder. It
                // already has its ExtId and pending entry from ModifyOrder.
                OnRegisterOrder(modifyOrder);
            }
            catch (Exception excp)
            {
                RaiseOrderError(modifyOrder, excp.Message, true);
            }
        }

        /// <summary>
        /// A failed cancel drops the replacement and reports it as a failed registration.
        /// </summary>
        private void FailPendingModifyOrder(Order order, string error)
        {
            var modifyOrder = _modifyOrders.TryGetAndRemove(order.ExtId);

            if (modifyOrder == null)
                return;

            LoggerHelper.LogError(this, w.hx(1895768323), modifyOrder, error);
            _ordersRegisterFailed?.Invoke(error, modifyOrder);
        }

        /// <summary>
        /// isNew is true only when GetOrAdd ran the factory, and the new manager wraps the existing
        /// or newly made Position.
        /// </summary>
        private TSecurityPositionManager GetOrCreatePositionManager(Portfolio portfolio, Security security, TPlusLimits? tPlusLimit, out bool isNew)
        {
            var created = false;

            var positionManager = _positionManagers.GetOrAdd((portfolio, security, tPlusLimit), c =>
            {
                created = true;

                var position = GetOrCreatePosition(portfolio, security, tPlusLimit);

                return CreatePositionManager(position);
            });

            isNew = created;

            return positionManager;
        }

        /// <summary>
        /// The entity factory may supply an existing Position for the portfolio and security. The
        /// T+ limit is set only on a Position built here.
        /// </summary>
        private Position GetOrCreatePosition(Portfolio portfolio, Security security, TPlusLimits? tPlusLimit)
        {
            return _positions.GetOrAdd((portfolio, security, tPlusLimit), k => Factory.GetOrCreatePosition(portfolio, security, (p, s) => new Position { Portfolio = p, Security = s, TPlusLimit = tPlusLimit }));
        }

        /// <summary>
        /// A linear scan of all managers for this security on every accepted quote. Each manager
        /// that reports a change gets the PnL hook and a PositionsChanged event.
        /// </summary>
        private void UpdatePositionsPnL(Security security, MarketDataType type, decimal price)
        {
            var list = _positionManagers.Cache.Where(pm => pm.Position.Security == security);

            foreach (var posManager in list)
            {
                var isChanged = posManager.UpdateOpenPnL(security, type, price);

                if (isChanged)
                {
                    PositionPnLChanged(posManager.Position);
                    RaisePosition(posManager, false);
                }
            }
        }

        /// <summary>
        /// Applies one new own trade to every manager for its portfolio and security, one per T+
        /// limit. Only a manager that reports a change raises an event and rearms the average-price
        /// timer.
        /// </summary>
        private void ProcessPositionsMyTrade(MyTrade myTrade)
        {
            var list = PositionManagers.Where(p => p.Position.Portfolio == myTrade.Portfolio && p.Position.Security == myTrade.Security);

            foreach (var position in list)
            {
                if (position.Process(myTrade))
                {
                    PositionPnLChanged(position.Position);
                    RaisePosition(position, false);
                    CheckAveragePrice(position);
                }
            }
        }

        /// <summary>
        /// The trade is created with the order's security, portfolio and direction. A trade id seen
        /// before is ignored, and in server mode so is a trade the entity factory already held.
        /// </summary>
        private void ProcessMyTradeForOrder<T>(Order order, string tradeId, T message, Action<T, MyTrade> update) where T : TMessage
        {
            var isNew = false;
            var isCreated = false;
            var mt = _myTrades.GetOrAdd(tradeId, _ =>
            {
                isNew = true;
                return Factory.GetOrCreateMyTrade(tradeId, c =>
                {
                    isCreated = true;
                    return new MyTrade { Order = order, Security = order.Security, Portfolio = order.Portfolio, OrderDirection = order.Direction, Id = c };
                });
            });
            
            if (ServerMode)
                if (!isCreated)
                    return;

            if (!isNew)
                return;

            // The update fills the trade before NewMyTrades and before positions see it.
            update(message, mt);
            LoggerHelper.LogInfo(this, w.hx(1895768362), mt);
            _newMyTrades?.Invoke(new[] { mt });
            ProcessPositionsMyTrade(mt);
        }
        
        /// <summary>
        /// Each manager is cleared before the map is emptied. The Position objects stay in
        /// _positions.
        /// </summary>
        private void ClearPositionManagers()
        {
            foreach (var posManager in _positionManagers.Cache)
                posManager.Clear();
            
            _positionManagers.Clear();
        }

        /// <summary>
        /// Skips managers not yet initialised. It recomputes from trades only where the average
        /// price is still not calculated, and raises a change only when the recomputation succeeds.
        /// </summary>
        private void UpdateAveragePrices()
        {
            foreach (var posManager in _positionManagers.Cache)
            {
                if (!posManager.IsPositionInitialized)
                    continue;

                if (posManager.Position.AveragePriceValueType == PositionAveragePriceValueTypes.NotCalculated && posManager.UpdateAveragePriceByTrades())
                    RaisePosition(posManager, false);
            }
        }

        /// <summary>
        /// While any position lacks an average price, each call calls Reset on the timer.
        /// </summary>
        private void CheckAveragePrice(TSecurityPositionManager posManager)
        {
            if (posManager.Position.AveragePriceValueType == PositionAveragePriceValueTypes.NotCalculated)
                _averagePriceTimer.Reset();
        }

        /// <summary>
        /// Only managers of type SecurityPositionManager are checked. A position without one
        /// returns false.
        /// </summary>
        public bool CanSetPositionAveragePrice(Position position)
        {
            if (position == null)
                throw new ArgumentNullException(nameof(position));

            var m = _positionManagers.Cache.OfType<SecurityPositionManager>().FirstOrDefault(i => i.Position == position);

            if (m == null)
                return false;

            return m.CalculateAveragePrice;
        }

        /// <summary>
        /// Runs on the message queue. A position without a manager at that time is ignored
        /// silently.
        /// </summary>
        public void SetPositionAveragePrice(Position position, decimal avgPrice)
        {
            if (position == null)
                throw new ArgumentNullException(nameof(position));

            Enqueue(() =>
            {
                var removePosManager = PositionManagers.FirstOrDefault(p => p.Position == position);

                if (removePosManager == null)
                    return;

                removePosManager.SetAveragePrice(avgPrice);
                RaisePosition(removePosManager, false);
            });
        }

        private bool GetIsConnected() => IsConnected;

        /// <summary>
        /// Always calls the supplied create function, so every lookup yields a fresh entity. Trades
        /// and depths are plain new objects.
        /// </summary>
        private sealed class DefaultEntityFactory : IEntityFactory
        {
            public Security GetOrCreateSecurity(string securityId, Func<string, Security> create) => create(securityId);

            public Portfolio GetOrCreatePortfolio(string accountId, Func<string, Portfolio> create) => create(accountId);

            public Position GetOrCreatePosition(Portfolio portfolio, Security security, Func<Portfolio, Security, Position> create) => create(portfolio, security);

            public Order GetOrCreateOrder(long extId, Func<long, Order> create) => create(extId);

            public MyTrade GetOrCreateMyTrade(string tradeId, Func<string, MyTrade> create) => create(tradeId);

            public Trade CreateTrade() => new Trade();

            public MarketDepth CreateMarketDepth() => new MarketDepth();
        }
    }
}
