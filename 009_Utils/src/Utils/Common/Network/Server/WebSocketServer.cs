namespace Utils.Common.Network.Server
{
    using System;
    using System.Collections.Generic;
    using System.Net;
    using Utils.Common.Collections.Synchronized;
    using Utils.Common.Logging;
    using Utils.Common.Network.Serialization;
    using Utils.Common.Network.Sessions;
    using Utils.Common.Queue;
    using WebSocketSharp;
    using WebSocketSharp.Server;

    /// <summary>
    /// WebSocket服务器（基于 websocket-sharp）
    /// </summary>
    public abstract class WebSocketServer<TRequest, TResponse> : Server<TRequest, TResponse>
    {
        /// <summary>
        /// Null means stopped: OnStart throws while it is set, and OnStop returns early when it is
        /// null.
        /// </summary>
        private WebSocketSharp.Server.WebSocketServer _server;
        /// <summary>
        /// Filled and emptied by the private session callbacks below; OnHeartbeat iterates its
        /// Cache.
        /// </summary>
        private readonly SyncList<WebSocketSession> _sessions = new SyncList<WebSocketSession>();

        /// <summary>
        /// Initializes a new instance of the <see cref="WebSocketServer{TRequest, TResponse}" /> class.
        /// </summary>
        /// <param name="queue">The queue.</param>
        /// <param name="requestSerializer">The request serializer.</param>
        /// <param name="responseSerializer">The response serializer.</param>
        protected WebSocketServer(
            IQueue queue,
            INetworkSerializer<TRequest> requestSerializer,
            INetworkSerializer<TResponse> responseSerializer)
            : base(queue, requestSerializer, responseSerializer)
        {

        }

        /// <summary>
        /// 开始处理
        /// </summary>
        protected override void OnStart()
        {
            if (_server != null)
            {
                throw new InvalidOperationException(R.Socket_background_running);
            }

            string address = $"ws://{EndPoint}";
            this.LogInfo("Init the server, endpoint: {0}", address);

            // KeepClean false turns off the library's automatic removal of inactive sessions; idle
            // sessions are handled by this class's heartbeat pings instead.
            _server = new WebSocketSharp.Server.WebSocketServer(address) { KeepClean = false };
            // Library log output is forwarded to this server's debug log.
            _server.Log.Output = OnServerLogInput;
            // The initializer runs for each new behaviour instance, and Init gives the instance
            // the back-reference it needs to report events.
            _server.AddWebSocketService<WebSocketSession>(
                "/",
                session => session.Init(this));
            _server.Start();
        }

        /// <summary>
        /// 停止处理
        /// </summary>
        protected override void OnStop()
        {
            this.LogInfo("Stopping...");

            if (_server == null)
            {
                return;
            }

            _server.Stop();
            _server = null;

            this.LogInfo("Stopped!");
        }

        /// <summary>
        /// 向指定的会话发送数据
        /// </summary>
        /// <param name="session">目标会话</param>
        /// <param name="request">请求</param>
        protected override void OnSend(INetworkSession session, TRequest request)
        {
            var bytes = RequestSerializer.Serialize(request);
            session.Send(bytes);
        }

        /// <summary>
        /// 向指定的会话发送数据
        /// </summary>
        /// <param name="sessions">目标会话</param>
        /// <param name="request">请求</param>
        protected override void OnSend(IEnumerable<INetworkSession> sessions, TRequest request)
        {
            // Serializes once and hands the same array to every session's Send.
            var bytes = RequestSerializer.Serialize(request);

            foreach (INetworkSession session in sessions)
            {
                session.Send(bytes);
            }
        }

        /// <summary>
        /// 关闭会话
        /// </summary>
        /// <param name="session">目标会话</param>
        protected override void OnClose(INetworkSession session)
        {
            session.Close();
        }

        /// <summary>
        /// 心跳
        /// </summary>
        protected override void OnHeartbeat()
        {
            foreach (WebSocketSession session in _sessions.Cache)
            {
                OnPing(session);
            }
        }

        /// <summary>
        /// Same idle rule as the socket server: a session is pinged only when idle for at least
        /// HeartbeatTimeout.
        /// </summary>
        private void OnPing(INetworkSession session)
        {
            if ((DateTime.Now - session.LastActiveTime) < HeartbeatTimeout)
            {
                return;
            }

            this.LogDebug("Ping the session.", session);
            session.Ping();
        }

        /// <summary>
        /// This private overload takes a WebSocketSession, so calls from the session class bind
        /// here rather than to the base class's protected OnSessionOpened(INetworkSession).
        /// </summary>
        private void OnSessionOpened(WebSocketSession session)
        {
            _sessions.Add(session);

            AddSessionOpened(session);
        }

        private void OnSessionClosed(WebSocketSession session)
        {
            _sessions.Remove(session);

            AddSessionClosed(session);
        }

        /// <summary>
        /// Every item the serializer yields from one message is queued separately.
        /// </summary>
        private void OnSessionMessage(WebSocketSession session, byte[] data)
        {
            foreach (TResponse response in ResponseSerializer.Deserialize(data))
            {
                AddSessionMessage(session, response);
            }
        }

        /// <summary>
        /// Only the message text is forwarded; the second argument is ignored.
        /// </summary>
        private void OnServerLogInput(LogData data, string local)
        {
            this.LogDebug("Server log: {0}", data.Message);
        }

        /// <summary>
        /// Library behaviour instance that also acts as this server's INetworkSession. The library
        /// creates it, the registration initializer calls Init, and its overrides report back to
        /// the server.
        /// </summary>
        private sealed class WebSocketSession : WebSocketBehavior, INetworkSession
        {
            /// <summary>
            /// Null until Init runs from the registration initializer.
            /// </summary>
            private WebSocketServer<TRequest, TResponse> _server;
            /// <summary>
            /// Updated on a successful send, a successful ping and any incoming message. It starts
            /// at DateTime.MinValue, so the first heartbeat pings a session that has not sent or
            /// received anything yet.
            /// </summary>
            private DateTime _lastActiveTime;
            private bool _isAlive;

            public WebSocketSession()
            {

            }

            public void Init(WebSocketServer<TRequest, TResponse> server)
            {
                _server = server;
                // EmitOnPing makes the library pass incoming pings to OnMessage, where they
                // refresh the activity time.
                EmitOnPing = true;
            }

            public override string ToString()
            {
                // Hash-based name used when sessions are logged.
                return $"WebSocketSession{{{GetHashCode()}}}";
            }

            EndPoint INetworkSession.EndPoint
            {
                get { return Context.UserEndPoint; }
            }

            DateTime INetworkSession.LastActiveTime
            {
                get { return _lastActiveTime; }
            }

            /// <summary>
            /// Reports the library's socket state, not the _isAlive field.
            /// </summary>
            public bool IsAlive
            {
                get { return State == WebSocketState.Open; }
            }

            /// <summary>
            /// These events accept subscribers but never raise them; the server learns of opens,
            /// closes and data through the behaviour overrides instead.
            /// </summary>
            event Action INetworkSession.Opened
            {
                add { }
                remove { }
            }

            event Action INetworkSession.Closed
            {
                add { }
                remove { }
            }

            event Action<Exception> INetworkSession.Error
            {
                add { }
                remove { }
            }

            event Action<byte[]> INetworkSession.NewData
            {
                add { }
                remove { }
            }

            /// <summary>
            /// The library has already accepted the connection, so Open only sets the flag.
            /// </summary>
            void INetworkSession.Open()
            {
                // it's auto accepted
                _isAlive = true;
            }

            void INetworkSession.Close()
            {
                Context.WebSocket.Close();
                _isAlive = false;
            }

            /// <summary>
            /// Data is sent only while the socket is open; otherwise a warning is logged and the
            /// data is dropped.
            /// </summary>
            void INetworkSession.Send(byte[] data)
            {
                if (State == WebSocketState.Open)
                {
                    _lastActiveTime = DateTime.Now;
                    Send(data);
                }
                else
                {
                    _server.LogWarn("Can not send data, session is abort!", this);
                }
            }

            void INetworkSession.SendRaw(byte[] data)
            {
                ((INetworkSession)this).Send(data);
            }

            /// <summary>
            /// The library's Ping returns whether a pong came back, and only then is the activity
            /// time refreshed.
            /// </summary>
            void INetworkSession.Ping()
            {
                _isAlive = Context.WebSocket.Ping();
                if (_isAlive)
                {
                    _lastActiveTime = DateTime.Now;
                }
            }

            protected override void OnOpen()
            {
                _server.OnSessionOpened(this);
            }

            protected override void OnClose(CloseEventArgs e)
            {
                _server.OnSessionClosed(this);
            }

            /// <summary>
            /// Any incoming frame, including a ping, counts as activity, but ping frames are not
            /// passed on as data.
            /// </summary>
            protected override void OnMessage(MessageEventArgs e)
            {
                _lastActiveTime = DateTime.Now;

                if (e.IsPing)
                {
                    return;
                }

                _server.OnSessionMessage(this, e.RawData);
            }

            protected override void OnError(ErrorEventArgs e)
            {

            }
        }
    }
}
