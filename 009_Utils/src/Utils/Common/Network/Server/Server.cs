namespace Utils.Common.Network.Server
{
    using System;
    using System.Collections.Generic;
    using System.Net;
    using Utils.Common.Logging;
    using Utils.Common.Network;
    using Utils.Common.Network.Serialization;
    using Utils.Common.Network.Sessions;
    using Utils.Common.Queue;

    /// <summary>
    /// 服务器
    /// </summary>
    public abstract class Server<TRequest, TResponse> : BaseLoggerSource, IServer<TRequest, TResponse>, IServer, IQueueProcessor
    {
        /// <summary>
        /// Carries session events back to Process. Start registers this instance with it and Stop
        /// unregisters it; every AddSession* call posts to it with this as the processor.
        /// </summary>
        private readonly IQueue _queue;
        /// <summary>
        /// Encodes outgoing TRequest values; subclasses read it through RequestSerializer in their
        /// OnSend overrides.
        /// </summary>
        private readonly INetworkSerializer<TRequest> _requestSerializer;
        /// <summary>
        /// Decodes incoming bytes into TResponse values; subclasses read it through
        /// ResponseSerializer when data arrives from a session.
        /// </summary>
        private readonly INetworkSerializer<TResponse> _responseSerializer;
        /// <summary>
        /// Becomes true only after OnStart returns without throwing, and false only after OnStop
        /// returns.
        /// </summary>
        private bool _isStarted;

        /// <summary>
        /// Initializes a new instance of the <see cref="Server{TRequest, TResponse}" /> class.
        /// </summary>
        /// <param name="queue">The queue.</param>
        /// <param name="requestSerializer">The request serializer.</param>
        /// <param name="responseSerializer">The response serializer.</param>
        protected Server(IQueue queue, INetworkSerializer<TRequest> requestSerializer, INetworkSerializer<TResponse> responseSerializer)
        {
            // All three dependencies are required; a null one throws ArgumentNullException naming
            // that parameter, before any field is set.
            if (queue == null)
            {
                throw new ArgumentNullException("queue");
            }

            if (requestSerializer == null)
            {
                throw new ArgumentNullException("requestSerializer");
            }

            if (responseSerializer == null)
            {
                throw new ArgumentNullException("responseSerializer");
            }

            _queue = queue;

            // Each server starts with its own new IdGenerator; the public setter lets callers
            // replace it.
            IdGenerator = new IdGenerator();

            _requestSerializer = requestSerializer;
            _responseSerializer = responseSerializer;

            // By default the server listens on localhost (any free port). Set EndPoint before
            // Start, because OnStart reads it to bind.
            EndPoint = new IPEndPoint(IPAddress.Loopback, 0); // default settings
            // With a zero timeout the subclasses' idle test (time since last activity <
            // HeartbeatTimeout) is false for any elapsed time of zero or more, so every heartbeat
            // pings every session. For example, 3 seconds idle against a zero timeout is not less,
            // so the session is pinged.
            HeartbeatTimeout = TimeSpan.Zero;
        }

        /// <summary>
        /// 请求序列换器
        /// </summary>
        public INetworkSerializer<TRequest> RequestSerializer
        {
            get { return _requestSerializer; }
        }

        /// <summary>
        /// 响应序列化器
        /// </summary>
        public INetworkSerializer<TResponse> ResponseSerializer
        {
            get { return _responseSerializer; }
        }

        /// <summary>
        /// 是否已经启动
        /// </summary>
        public bool IsStarted
        {
            get { return _isStarted; }
        }

        /// <summary>
        /// Private setter keeps IsStarted read-only from outside; only Start and Stop change it.
        /// </summary>
        private void SetIsStarted(bool value)
        {
            _isStarted = value;
        }

        /// <summary>
        /// 监听地址
        /// </summary>
        public EndPoint EndPoint { get; set; }

        /// <summary>
        /// Id生成器
        /// </summary>
        public IdGenerator IdGenerator { get; set; }

        /// <summary>
        /// 会话心跳超时时间，若超时，将会进行ping操作
        /// </summary>
        public TimeSpan HeartbeatTimeout { get; set; }

        #region Events
        /// <summary>
        /// 会话链接处理事件
        /// </summary>
        public event Action<INetworkSession> SessionOpened;
        /// <summary>
        /// 会话断开连接事件
        /// </summary>
        public event Action<INetworkSession> SessionClosed;
        /// <summary>
        /// 会话有数据接收事件
        /// </summary>
        public event Action<INetworkSession, TResponse> NewMessage;
        #endregion

        #region Public methods
        /// <summary>
        /// 启动
        /// </summary>
        public void Start()
        {
            this.LogInfo("Starting...");
            // Registration comes before OnStart, so this processor is already registered when the
            // transport starts running and can post queue items.
            _queue.Register(this);

            OnStart();

            SetIsStarted(true);
            this.LogInfo("Started!");
        }
        /// <summary>
        /// 停止
        /// </summary>
        public void Stop()
        {
            this.LogInfo("Stopping...");
            // Stop runs the steps in Start's order: queue registration first, then the transport
            // hook, then the flag.
            _queue.UnRegister(this);

            OnStop();

            SetIsStarted(false);
            this.LogInfo("Stopped!");
        }


        /// <summary>
        /// 向指定的会话发送数据
        /// </summary>
        /// <param name="session">目标会话</param>
        /// <param name="request">数据</param>
        public void Send(INetworkSession session, TRequest request)
        {
            // Both arguments are checked here, so subclass OnSend overrides can assume a non-null
            // session and request.
            if (session == null)
            {
                throw new ArgumentNullException("session");
            }

            if (request == null)
            {
                throw new ArgumentNullException("request");
            }

            OnSend(session, request);
        }
        /// <summary>
        /// 向指定的会话列表发送数据
        /// </summary>
        /// <param name="sessions">目标会话列表</param>
        /// <param name="request">数据</param>
        public void Send(IEnumerable<INetworkSession> sessions, TRequest request)
        {
            // Only the sequence itself is checked; null entries inside it are passed on to OnSend
            // unchecked.
            if (sessions == null)
            {
                throw new ArgumentNullException("sessions");
            }

            if (request == null)
            {
                throw new ArgumentNullException("request");
            }

            OnSend(sessions, request);
        }


        /// <summary>
        /// 关闭会话
        /// </summary>
        /// <param name="session">目标会话</param>
        public void Close(INetworkSession session)
        {
            // Validation happens here; the actual shutdown of the connection is left to the
            // subclass's OnClose.
            if (session == null)
            {
                throw new ArgumentNullException("session");
            }

            OnClose(session);
        }

        /// <summary>
        /// Called by the queue for each item posted by the AddSession* methods. The cast means any
        /// IQueueItem that is not a ServerQueueItem throws InvalidCastException.
        /// </summary>
        void IQueueProcessor.Process(IQueueItem item)
        {
            ServerQueueItem currentItem = (ServerQueueItem)item;

            switch (currentItem.Type)
            {
                case ServerQueueItemType.SessionOpened:
                    {
                        OnSessionOpened(currentItem.Session);
                    }
                    break;
                case ServerQueueItemType.SessionClosed:
                    {
                        OnSessionClosed(currentItem.Session);
                    }
                    break;
                // RequestDone is the type set by the TResponse constructor, so this case carries a
                // received message to OnNewMessage.
                case ServerQueueItemType.RequestDone:
                    {
                        OnNewMessage(currentItem.Session, currentItem.Response);
                    }
                    break;
                case ServerQueueItemType.RequestException:
                    {

                    }
                    break;
                // A type value outside the enum throws rather than being ignored.
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// The queue's heartbeat tick is forwarded to the subclass, which decides which sessions to
        /// ping.
        /// </summary>
        void IQueueProcessor.ProcessHeartbeat()
        {
            OnHeartbeat();
        }
        #endregion

        #region Abstract methods
        /// <summary>
        /// 开始处理
        /// </summary>
        protected abstract void OnStart();
        /// <summary>
        /// 停止处理
        /// </summary>
        protected abstract void OnStop();
        /// <summary>
        /// 向指定的会话发送数据
        /// </summary>
        /// <param name="session">目标会话</param>
        /// <param name="request">请求</param>
        protected abstract void OnSend(INetworkSession session, TRequest request);
        /// <summary>
        /// 向指定的会话列表发送数据
        /// </summary>
        /// <param name="sessions">目标会话列表</param>
        /// <param name="request">请求</param>
        protected abstract void OnSend(IEnumerable<INetworkSession> sessions, TRequest request);
        /// <summary>
        /// 关闭会话
        /// </summary>
        /// <param name="session">目标会话</param>
        protected abstract void OnClose(INetworkSession session);
        /// <summary>
        /// 心跳
        /// </summary>
        protected abstract void OnHeartbeat();
        #endregion

        #region Add events
        /// <summary>
        /// 添加会话打开事件
        /// </summary>
        /// <param name="session">会话</param>
        protected void AddSessionOpened(INetworkSession session)
        {
            // Events are queued rather than raised here, so SessionOpened subscribers run only
            // when the queue calls Process, not on the transport's callback.
            _queue.Process(this, new ServerQueueItem(session, ServerQueueItemType.SessionOpened));
        }
        /// <summary>
        /// 添加会话断开连接事件
        /// </summary>
        /// <param name="session">会话</param>
        protected void AddSessionClosed(INetworkSession session)
        {
            // Same queued path as opening; OnSessionClosed and the SessionClosed event run only
            // when the queue calls Process.
            _queue.Process(this, new ServerQueueItem(session, ServerQueueItemType.SessionClosed));
        }
        /// <summary>
        /// 添加会话数据处理事件
        /// </summary>
        /// <param name="session">会话</param>
        /// <param name="response">接收到的响应</param>
        protected void AddSessionMessage(INetworkSession session, TResponse response)
        {
            // Uses the TResponse constructor, which sets the item type to RequestDone.
            _queue.Process(this, new ServerQueueItem(session, response));
        }
        #endregion

        #region Protected event methods
        /// <summary>
        /// 会话开启事件
        /// </summary>
        /// <param name="session">会话</param>
        protected virtual void OnSessionOpened(INetworkSession session)
        {
            // Overrides should call the base method to keep this logging and the SessionOpened
            // event.
            this.LogInfo("Session opened!", session);

            // With no subscribers the null-conditional call does nothing.
            SessionOpened?.Invoke(session);
        }
        /// <summary>
        /// 会话结束/关闭事件
        /// </summary>
        /// <param name="session">会话</param>
        protected virtual void OnSessionClosed(INetworkSession session)
        {
            // Closing is logged at warning level, unlike opening, which is logged at info level.
            this.LogWarn("Session closed!", session);

            SessionClosed?.Invoke(session);
        }
        /// <summary>
        /// 接收到了新的请求内容的事件
        /// </summary>
        /// <param name="session">会话</param>
        /// <param name="response">响应内容</param>
        protected virtual void OnNewMessage(INetworkSession session, TResponse response)
        {
            // Logs each received message at debug level together with its session before raising
            // NewMessage.
            this.LogDebug("New message!", session, response);

            NewMessage?.Invoke(session, response);
        }
        #endregion

        #region Queue Item
        /// <summary>
        /// The constructors choose the value: the TResponse constructor gives RequestDone, the
        /// Exception constructor gives RequestException, and the general one takes the value from
        /// its caller.
        /// </summary>
        private enum ServerQueueItemType
        {
            SessionOpened = 0,
            SessionClosed = 1,
            RequestException = 2,
            RequestDone = 3
        }

        /// <summary>
        /// Immutable carrier for one queued event; every field is set only in a constructor.
        /// </summary>
        private sealed class ServerQueueItem : IQueueItem
        {
            private readonly ServerQueueItemType _type;
            private readonly INetworkSession _session;
            private readonly TResponse _response;
            private readonly Exception _error;

            /// <summary>
            /// For type-only items Response keeps its default value and Error stays null.
            /// </summary>
            public ServerQueueItem(INetworkSession session, ServerQueueItemType type)
            {
                _type = type;
                _session = session;
            }

            public ServerQueueItem(INetworkSession session, Exception error)
            {
                _type = ServerQueueItemType.RequestException;
                _session = session;
                _error = error;
            }

            /// <summary>
            /// Only this constructor stores a response; Process reads it back in the RequestDone
            /// case.
            /// </summary>
            public ServerQueueItem(INetworkSession session, TResponse response)
            {
                _type = ServerQueueItemType.RequestDone;
                _session = session;
                _response = response;
            }

            public ServerQueueItemType Type
            {
                get { return _type; }
            }
            public INetworkSession Session
            {
                get { return _session; }
            }
            public TResponse Response
            {
                get { return _response; }
            }
            public Exception Error
            {
                get { return _error; }
            }

            /// <summary>
            /// For received messages the text is the payload's own ToString, so Response must be
            /// non-null there; other items print the type name, for example "SessionClosed".
            /// </summary>
            public override string ToString()
            {
                if (Type == ServerQueueItemType.RequestDone)
                {
                    return Response.ToString();
                }

                return Type.ToString();
            }
        }
        #endregion
    }
}
