/*
 * Hosts TCP connections for the queued server base. OnStart binds a listening socket to EndPoint
 * and starts an accept loop in which each callback sets up one session and then posts the next
 * accept. Every accepted socket becomes a SocketSession that shares the server's buffer and object
 * pools and gets its own new TFormatter; lambdas on its events track it in _sessions and forward
 * open, close and decoded data to the base class's AddSession* methods. OnStop closes the tracked
 * sessions and the listener, and OnHeartbeat pings the ones that have been idle. The two-parameter
 * class is a shorthand that uses one type and one serializer for both directions.
 */
namespace Utils.Common.Network.Server
{
    using System;
    using System.Collections.Generic;
    using System.Net;
    using System.Net.Sockets;
    using Utils.Common.Collections;
    using Utils.Common.Collections.Synchronized;
    using Utils.Common.Logging;
    using Utils.Common.Network.Serialization;
    using Utils.Common.Network.Sessions;
    using Utils.Common.Network.Sessions.Sockets;
    using Utils.Common.Queue;

    /// <summary>
    /// Socket服务器
    /// </summary>
    /// <typeparam name="TMessage">Socket包类型</typeparam>
    /// <typeparam name="TFormatter">数据格式化程序类型</typeparam>
    public class SocketServer<TMessage, TFormatter> : SocketServer<TMessage, TMessage, TFormatter>
        where TFormatter : IDataFormatter, new()
    {
        /// <summary>
        /// 初始化<see cref="SocketServer&lt;TMessage, TFormatter&gt;" />类型的实例
        /// </summary>
        /// <param name="queue">使用的请求队列</param>
        /// <param name="serializer">通讯序列化型</param>
        protected SocketServer(IQueue queue,
            INetworkSerializer<TMessage> serializer)
            : base(queue, serializer, serializer)
        {

        }
    }

    /// <summary>
    /// Socket服务器
    /// </summary>
    /// <typeparam name="TRequest">请求类型</typeparam>
    /// <typeparam name="TResponse">响应类型</typeparam>
    /// <typeparam name="TFormatter">数据格式化程序类型</typeparam>
    public class SocketServer<TRequest, TResponse, TFormatter> : Server<TRequest, TResponse>
        where TFormatter : IDataFormatter, new()
    {
        /// <summary>
        /// Null means stopped: OnStart refuses to run while it is set, and OnStop returns early
        /// when it is null.
        /// </summary>
        private Socket _server;
        /// <summary>
        /// A session is added by its Opened handler and removed by its Closed handler; Stop and
        /// heartbeat iterate its Cache rather than the list directly.
        /// </summary>
        private readonly SyncList<INetworkSession> _sessions = new SyncList<INetworkSession>();
        /// <summary>
        /// Cleared by OnStop before anything is closed, so accept callbacks that complete during
        /// shutdown return at once and do not re-arm.
        /// </summary>
        private bool _isRunning;
        /// <summary>
        /// Both pools are shared by every accepted session through the SocketSessionContext built
        /// in OnAccept.
        /// </summary>
        private readonly IObjectPool<SaeaObject> _saeaObjectPool = new SaeaObjectPool(128, 32, 256);
        private readonly IRecvBufferPool _recvBufferPool = new RecvBufferPool(128, 32, 8192);
        /// <summary>
        /// Used only by the multi-session OnSend; each accepted session gets its own new
        /// TFormatter.
        /// </summary>
        private readonly IDataFormatter _resultDataFormatter = new TFormatter();

        /// <summary>
        /// 初始化<see cref="SocketServer&lt;TRequest, TResponse, TFormatter&gt;" />类型的实例
        /// </summary>
        /// <param name="queue">使用的请求队列</param>
        /// <param name="requestSerializer">请求对象序列化器</param>
        /// <param name="responseSerializer">响应对象序列化器</param>
        protected SocketServer(IQueue queue,
            INetworkSerializer<TRequest> requestSerializer,
            INetworkSerializer<TResponse> responseSerializer)
            : base(queue, requestSerializer, responseSerializer) { }

        /// <summary>
        /// 开始
        /// </summary>
        protected override void OnStart()
        {
            // A second start without a stop in between throws instead of opening a second
            // listener.
            if (_server != null)
            {
                throw new InvalidOperationException(R.Socket_background_running);
            }

            this.LogInfo("Init the server, endpoint: {0}", EndPoint);

            // The address family comes from EndPoint, so an IPv4 or IPv6 endpoint gets a matching
            // TCP stream socket.
            _server = new Socket(EndPoint.AddressFamily, System.Net.Sockets.SocketType.Stream, ProtocolType.Tcp);
            _server.MakeNotInheritable();
            _server.Bind(EndPoint);
            _server.Listen(int.MaxValue);

            // Set before the first BeginAccept so the first callback sees the server as running.
            _isRunning = true;
            _server.BeginAccept(OnAccept, null);
        }

        /// <summary>
        /// 停止
        /// </summary>
        protected override void OnStop()
        {
            if (_server == null)
            {
                return;
            }

            // Cleared first so pending accept callbacks stop before the listener is closed.
            _isRunning = false;

            // Each Close goes through the base Close to OnClose and then session.Close.
            foreach (INetworkSession session in _sessions.Cache)
            {
                Close(session);
            }

            _server.Close();
            _server = null;
        }

        /// <summary>
        /// 发送数据
        /// </summary>
        /// <param name="session">目标会话</param>
        /// <param name="request">数据</param>
        protected override void OnSend(INetworkSession session, TRequest request)
        {

            var bytes = RequestSerializer.Serialize(request);
            session.Send(bytes);
        }

        /// <summary>
        /// 发送数据
        /// </summary>
        /// <param name="sessions">目标会话列表</param>
        /// <param name="request">数据</param>
        protected override void OnSend(IEnumerable<INetworkSession> sessions, TRequest request)
        {
            // Serialization and formatting happen once per call, and the same array goes to every
            // session through SendRaw; a broadcast to 100 sessions runs the serializer and
            // formatter once, not 100 times.
            var bytes = RequestSerializer.Serialize(request);

            byte[] sendBytes = _resultDataFormatter.Format(bytes);
            foreach (INetworkSession session in sessions)
            {
                session.SendRaw(sendBytes);
            }
        }

        /// <summary>
        /// 关闭会话
        /// </summary>
        /// <param name="session">目标回话</param>
        protected override void OnClose(INetworkSession session)
        {
            session.Close();
        }

        /// <summary>
        /// 心跳
        /// </summary>
        protected override void OnHeartbeat()
        {
            // Idle is judged per session by OnPing.
            foreach (INetworkSession session in _sessions.Cache)
            {
                OnPing(session);
            }
        }

        private void OnAccept(IAsyncResult ar)
        {
            try
            {
                if (!_isRunning)
                {
                    return;
                }

                // The next BeginAccept is posted only after this session is set up, so accepts are
                // handled one at a time. If anything before the re-arm throws, the catch re-arms
                // instead while the server is still running.
                Socket holder = _server.EndAccept(ar);
                holder.NoDelay = true;
                holder.Blocking = false;

                // One context per connection, built around the server's shared pools.
                var context = new SocketSessionContext(_recvBufferPool, _saeaObjectPool);
                SocketSession session = new SocketSession(holder, context, new TFormatter());

                // The session enters _sessions before its opened event is queued.
                Action onOpened = () =>
                    {
                        _sessions.Add(session);

                        AddSessionOpened(session);
                    };
                // Declared before it is assigned so the lambda can name itself when it
                // unsubscribes.
                Action onClosed = null;
                Action<Exception> onError = exception =>
                    {
                        this.LogError(string.Format(R.Socket_session_error, session), exception);
                    };
                // One buffer can decode to several items, and each one is queued as its own
                // message.
                Action<byte[]> onNewData = data =>
                    {
                        foreach (TResponse response in ResponseSerializer.Deserialize(data))
                        {
                            AddSessionMessage(session, response);
                        }
                    };
                onClosed = () =>
                    {
                        // Removing the session and detaching all four handlers happens before the
                        // closed event is queued.
                        _sessions.Remove(session);

                        session.Opened -= onOpened;
                        session.Closed -= onClosed;
                        session.Error -= onError;
                        session.NewData -= onNewData;

                        AddSessionClosed(session);
                    };

                // The handlers are attached before Open, so any event raised during Open reaches
                // them.
                session.Opened += onOpened;
                session.Closed += onClosed;
                session.Error += onError;
                session.NewData += onNewData;
                session.Open();

                _server.BeginAccept(OnAccept, ar.AsyncState);
            }
            catch (Exception ex)
            {
                this.LogError(R.Socket_accept_error, ex);

                // Read into a local once, so the check and the BeginAccept call use the same
                // socket reference even if OnStop sets the field to null in between.
                Socket server = _server;
                if (_isRunning && server != null)
                {
                    try
                    {
                        server.BeginAccept(OnAccept, ar.AsyncState);
                    }
                    catch (Exception rearmEx)
                    {
                        this.LogError(R.Socket_accept_error, rearmEx);
                    }
                }
            }
        }

        private void OnPing(INetworkSession session)
        {
            // A session is pinged only once it has been idle for at least HeartbeatTimeout. With a
            // 30-second timeout, 10 seconds idle returns early and 45 seconds idle sends a ping.
            if ((DateTime.Now - session.LastActiveTime) < HeartbeatTimeout)
            {
                return;
            }

            this.LogDebug("Ping the session.", session);
            session.Ping();
        }
    }
}
