/*
 * Runs a TCP listener that passes each accepted socket to a caller-supplied factory, which builds
 * a session bound to one shared message handler, and then starts that session. SessionInfo holds
 * per-connection type, remote address, state and logger naming; assigning a User marks the session
 * LoggedIn and renames its logger after the login. SocketSession drives one connection with two
 * reusable SocketAsyncEventArgs. Its receive loop hands each chunk to Process and re-posts itself.
 * On the send side, Send enqueues and at most one send chain runs at a time, with each completion
 * draining whatever was queued meanwhile. Subclasses supply buffer filling, message processing and
 * the logout message.
 */
namespace OBVENO.DataFeedsCore.SessionServer
{
    using System;
    using System.Collections.Concurrent;
    using System.Net;
    using System.Net.Sockets;
    using System.Threading;

    using Utils.Common.Logging;

    public abstract class SessionInfo : BaseLoggerSource
    {
        private User _user;

        public abstract void Start();

        public abstract void Stop();

        /// <summary>
        /// The logger starts out named from the type plus this object's hash code and keeps that
        /// name until a non-null User is assigned.
        /// </summary>
        protected SessionInfo(SessionInfoType type, EndPoint address)
        {
            Type = type;
            Address = address;

            this.InitLogger(this);
        }

        public SessionInfoType Type { get; }

        public EndPoint Address { get; }

        public ServerStates State { get; protected set; }

        public User User
        {
            get => _user;
            // Reassigning the same instance does nothing; assigning null clears the user but
            // leaves State and the logger name unchanged, while a non-null user sets LoggedIn and
            // renames the logger.
            set
            {
                if (ReferenceEquals(_user, value))
                    return;

                _user = value;

                if (value == null)
                    return;

                SetLoggedIn();
                this.InitLogger(User.Login);
                RaiseLoggingSettingsChanged();
            }
        }

        /// <summary>
        /// Public, so State can be set to LoggedIn without assigning a User.
        /// </summary>
        public void SetLoggedIn()
        {
            State = ServerStates.LoggedIn;
        }

        /// <summary>
        /// Only the hash code of param enters the name, so two sessions whose logins are equal
        /// strings get the same logger name.
        /// </summary>
        private void InitLogger(object param)
        {
            LoggerName = $"{Type}-{param.GetHashCode()}";
            RaiseLoggingSettingsChanged();
        }
    }

    public class SessionServer<TSession, TMessage> : BaseLoggerSource, ISessionServer
        where TSession : SessionInfo
    {
        /// <summary>
        /// Gets the accepted socket and the shared handler and returns a session that OnBeginAccept
        /// then starts.
        /// </summary>
        private readonly Func<Socket, Action<TSession, TMessage>, TSession> _sessionFactory;
        private readonly Action<TSession, TMessage> _handler;
        private Socket _listener;
        private ServerStates _state;

        public SessionServer(string name, Func<Socket, Action<TSession, TMessage>, TSession> sessionFactory, Action<TSession, TMessage> handler)
        {
            if (name == null) throw new ArgumentNullException(nameof(name));
            if (sessionFactory == null) throw new ArgumentNullException(nameof(sessionFactory));
            if (handler == null) throw new ArgumentNullException(nameof(handler));

            LoggerName = name;
            _sessionFactory = sessionFactory;
            _handler = handler;
            Address = "127.0.0.1";
            Port = 1024;
        }

        public string Address { get; set; }

        public int Port { get; set; }

        public ServerStates State => _state;

        /// <summary>
        /// A non-null _listener marks the server as started, so a second Start without Stop throws;
        /// Address must be an IP literal, otherwise IPAddress.Parse throws with _state left at
        /// Starting.
        /// </summary>
        public void Start()
        {
            if (_listener != null)
                throw new InvalidOperationException("Already started.");

            _state = ServerStates.Starting;

            var ipep = new IPEndPoint(IPAddress.Parse(Address), Port);
            this.LogInfo("Starting listener {0} ", ipep);
            _listener = new Socket(ipep.Address.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
            _listener.Bind(ipep);
            // The requested backlog is int.MaxValue, leaving the effective limit to the operating
            // system.
            _listener.Listen(int.MaxValue);
            // Each BeginAccept takes one connection; OnBeginAccept posts the next one.
            _listener.BeginAccept(OnBeginAccept, null);
            _state = ServerStates.Started;
            this.LogInfo("Listener started");
        }

        /// <summary>
        /// Only the listener is closed here; sessions already accepted keep running.
        /// </summary>
        public void Stop()
        {
            if (_listener == null)
                return;

            _state = ServerStates.Stopping;
            this.LogInfo("Stopping listener");
            _listener.Close();
            _listener.Dispose();
            _listener = null;
            _state = ServerStates.Stopped;
            this.LogInfo("Listener stopped");
        }

        private void OnBeginAccept(IAsyncResult ar)
        {
            Socket socket = null;
            try
            {
                // A failing factory or Start closes the accepted socket and accepting goes on;
                // after Stop, EndAccept on the null listener lands in the catch.
                socket = _listener.EndAccept(ar);
                var session = _sessionFactory(socket, _handler);
                session.Start();
            }
            catch (Exception ex)
            {
                this.LogError("Begin accept error", ex);
                // A null socket means EndAccept itself failed, so the method returns without
                // posting another accept and the accept loop ends.
                if (socket == null)
                    return;
                socket.Close();
            }

            try
            {
                // Reached after a started session and after a factory or Start failure alike;
                // AsyncState is passed on unchanged, null as set by Start.
                _listener.BeginAccept(OnBeginAccept, ar.AsyncState);
            }
            catch (Exception ex)
            {
                this.LogError("Begin accept error", ex);
            }
        }
    }

    public abstract class SocketSession<TMessage> : SessionInfo
        where TMessage : class
    {
        /// <summary>
        /// SetSendBuffer receives the whole queue and takes from it whatever goes into one send.
        /// </summary>
        private readonly ConcurrentQueue<TMessage> _messageOutQueue = new ConcurrentQueue<TMessage>();
        private readonly object _writeQueueLock = new object();
        private readonly Socket _socket;
        private readonly SocketAsyncEventArgs _inEventArgs;
        private readonly SocketAsyncEventArgs _outEventArgs;

        /// <summary>
        /// 1 while a send chain is active; only the caller that flips it from 0 to 1 calls
        /// SendCurrentMessages.
        /// </summary>
        private int _sendingInprogress;
        /// <summary>
        /// Spin flag around enqueue plus flag test, so Send cannot enqueue between OnSendCompleted
        /// seeing an empty queue and clearing _sendingInprogress.
        /// </summary>
        private int _writeQueueEntranceFlag;

        /// <summary>
        /// RemoteEndPoint is read with ?. so a null socket reaches the explicit
        /// ArgumentNullException below instead of failing inside the base call.
        /// </summary>
        protected SocketSession(SessionInfoType type, Socket socket)
            : base(type, socket?.RemoteEndPoint)
        {
            if (socket == null)
                throw new ArgumentNullException(nameof(socket));

            _socket = socket;

            _inEventArgs = new SocketAsyncEventArgs();
            _inEventArgs.Completed += OnReceiveCompleted;

            _outEventArgs = new SocketAsyncEventArgs();
            _outEventArgs.Completed += OnSendCompleted;
        }

        protected abstract void Process(SocketAsyncEventArgs e);

        protected abstract void SetSendBuffer(ConcurrentQueue<TMessage> queue, SocketAsyncEventArgs e);

        protected abstract void SetReceiveBuffer(SocketAsyncEventArgs e);

        protected abstract void SendLogout(string reason = null);

        /// <summary>
        /// The count is a snapshot; _writeQueueLock is not the spin flag that Send and
        /// OnSendCompleted use.
        /// </summary>
        public int QueueLength
        {
            get
            {
                lock (_writeQueueLock)
                    return _messageOutQueue.Count;
            }
        }

        /// <summary>
        /// Discards messages left from earlier, prepares the receive buffer and sets Started before
        /// the first receive is posted.
        /// </summary>
        public override void Start()
        {
            this.LogInfo($"Starting {Type} session from {Address} ({this.GetHashCode()})");

            while (_messageOutQueue.TryDequeue(out _)) { }
            SetReceiveBuffer(_inEventArgs);
            State = ServerStates.Started;

            // ReceiveAsync returns false when it completed synchronously, and then Completed is
            // not raised, so the handler is called directly.
            if (!_socket.ReceiveAsync(_inEventArgs))
                OnReceiveCompleted(this, _inEventArgs);

            this.LogDebug($"Session started");
        }

        /// <summary>
        /// Shutdown is tried only while connected, and a failure there is logged, not rethrown;
        /// Close always runs, while a repeated Stop skips the logging and DisposeLogger.
        /// </summary>
        public override void Stop()
        {
            try
            {
                if (_socket.Connected)
                {
                    _socket.Shutdown(SocketShutdown.Both);
                }
            }
            catch (Exception ex)
            {
                this.LogError($"Socket shutdown error", ex);
            }

            _socket.Close();

            if (State == ServerStates.Stopped)
                return;

            State = ServerStates.Stopped;
            this.LogDebug($"Session stopped");
            this.DisposeLogger();
        }

        /// <summary>
        /// Throws unless Starting, Started or LoggedIn. The caller that wins the 0-to-1 flip of
        /// _sendingInprogress runs SendCurrentMessages on its own thread; every other caller only
        /// enqueues, and OnSendCompleted picks its message up.
        /// </summary>
        public void Send(TMessage message)
        {
            if (message == null) throw new ArgumentNullException(nameof(message));
            if (_socket == null) throw new InvalidOperationException("Socket closed.");
            if (State != ServerStates.Starting
                && State != ServerStates.Started
                && State != ServerStates.LoggedIn)
                throw new InvalidOperationException($"Session not started, state is {State}.");

            // защищаем вход в очередь на отправку сообщений
            while (Interlocked.CompareExchange(ref _writeQueueEntranceFlag, 1, 0) != 0) { }
            _messageOutQueue.Enqueue(message);
            var sendingInprogress = Interlocked.CompareExchange(ref _sendingInprogress, 1, 0);
            // снимаем защиту очереди
            Interlocked.CompareExchange(ref _writeQueueEntranceFlag, 0, 1);

            if (sendingInprogress == 0)
                SendCurrentMessages();
        }

        /// <summary>
        /// A LoggedIn session is not closed here but sent a logout through the subclass; in any
        /// other state it stops at once.
        /// </summary>
        protected void CloseClientSocket(string reason = null)
        {
            if (State != ServerStates.LoggedIn)
            {
                Stop();
                return;
            }

            SendLogout(reason);
        }

        /// <summary>
        /// Fills _outEventArgs from the queue and posts it; a synchronous completion calls
        /// OnSendCompleted directly because Completed is not raised then.
        /// </summary>
        private void SendCurrentMessages()
        {
            SetSendBuffer(_messageOutQueue, _outEventArgs);

            try
            {
                if (!_socket.SendAsync(_outEventArgs))
                    OnSendCompleted(this, _outEventArgs);
            }
            catch (Exception ex)
            {
                this.LogError("TCP send error", ex);
                CloseClientSocket();
            }
        }

        private void OnReceiveCompleted(object sender, SocketAsyncEventArgs e)
        {
            if (e.LastOperation != SocketAsyncOperation.Receive)
            {
                this.LogError("Received LastOperation is {0}", e.LastOperation);
                return;
            }

            if (e.SocketError != SocketError.Success)
            {
                // Errors outside Started or LoggedIn, such as one arising after Stop has closed
                // the socket, end the loop without logging.
                if (State != ServerStates.Started
                    && State != ServerStates.LoggedIn)
                    return;

                this.LogError("Error on disconnect {0}", e.SocketError);
                CloseClientSocket();
                return;
            }

            // Zero bytes with success means the peer closed the connection, so the session ends
            // without a logout, whether logged in or not.
            if (e.BytesTransferred == 0)
            {
                if (User != null)
                    this.LogError("No data available. User is still logged in");

                Stop();
                return;
            }

            // The same e is re-posted for the next receive right after this, so Process has to
            // finish with its buffer before returning.
            Process(e);

            if (!_socket.Connected)
            {
                this.LogError("Unexpected disconnect");
                CloseClientSocket();
                return;
            }

            try
            {
                // A synchronous completion recurses into this handler rather than raising
                // Completed.
                if (!_socket.ReceiveAsync(e))
                    OnReceiveCompleted(this, e);
            }
            catch (Exception ex)
            {
                this.LogError("Receive error", ex);
                CloseClientSocket();
            }
        }

        private void OnSendCompleted(object sender, SocketAsyncEventArgs e)
        {
            if (e.LastOperation != SocketAsyncOperation.Send)
            {
                this.LogError("Received LastOperation is {0}", e.LastOperation);
                return;
            }

            if (e.SocketError != SocketError.Success)
            {
                // Failures are logged only in Started state; other states return silently.
                if (State == ServerStates.Started)
                    this.LogError("Error sending message {0}", e.SocketError);

                return;
            }

            if (!_socket.Connected)
            {
                this.LogError("Send. Unexpected disconnect");
                return;
            }

            // защищаем вход в очередь на отправку сообщений
            while (Interlocked.CompareExchange(ref _writeQueueEntranceFlag, 1, 0) != 0) { }

            // Under the spin flag, either the queue still holds messages and this chain goes on,
            // or the flag is cleared. A Send racing this point therefore either enqueues first and
            // is seen here, or waits, finds _sendingInprogress at 0 and starts a new chain.
            var isQueueNotEmpty = false;

            // если очередь для отправки сообщений не пуста, необходимо отправить ее текущее состояние
            if (!_messageOutQueue.IsEmpty)
            {
                isQueueNotEmpty = true;
            }
            else
            {
                // выставляем флаг, что отправка сообщений завершена
                Interlocked.CompareExchange(ref _sendingInprogress, 0, 1);
            }

            // снимаем защиту очереди
            Interlocked.CompareExchange(ref _writeQueueEntranceFlag, 0, 1);

            // The next send is posted after the spin flag is released, so Send callers are not
            // held while SetSendBuffer runs.
            if (isQueueNotEmpty)
                SendCurrentMessages();
        }
    }
}
