/*
 * Runs a client connection as a state machine whose work is routed through a shared queue. Connect
 * and disconnect requests, session events and received responses are wrapped in QueueItem values,
 * handed to the queue, and reach one dispatch switch through IQueueProcessor.Process. Connect
 * registers the client with the queue first, and the requested-shutdown path unregisters it once
 * the session has closed. A derived class supplies each session through CreateSession and consumes
 * responses through OnProcess(TResponse). When a session closes unexpectedly, a ReconnectionTimer
 * calls OnConnect again to open a new session.
 */
namespace Utils.Common.Network.Client
{
	using Serialization;
	using Logging;
	using Queue;
	using Sessions;
	using System;
	using System.Net;

	public abstract class Client<TRequest, TResponse> : BaseLoggerSource, IClient<TRequest, TResponse>, IQueueProcessor
	{
		private readonly IQueue _queue;
		private readonly INetworkSerializer<TRequest> _requestSerializer;
		private readonly INetworkSerializer<TResponse> _responseSerializer;
		private readonly ReconnectionTimer _reconnectionTimer;
		private INetworkSession _session;
		private readonly IdGenerator _idGenerator;

		protected Client(IQueue queue, INetworkSerializer<TRequest> requestSerializer, INetworkSerializer<TResponse> responseSerializer)
		{
			if (queue == null)
				throw new ArgumentNullException("queue");

			if (requestSerializer == null)
				throw new ArgumentNullException("requestSerializer");

			if (responseSerializer == null)
				throw new ArgumentNullException("responseSerializer");

			ConnectionState = ConnectionStates.Disconnected;

			_queue = queue;
			_requestSerializer = requestSerializer;
			_responseSerializer = responseSerializer;

			// The timer re-enters through OnConnect, so a retry queues a Connect item just as
			// Connect does. It stops itself once IsConnected returns true.
			_reconnectionTimer = new ReconnectionTimer(this, IsConnected, OnConnect);

			_idGenerator = new IdGenerator();

			HeartbeatTimeout = TimeSpan.FromSeconds(1);
		}

		public IdGenerator IdGenerator
		{
			get { return _idGenerator; }
		}

		public ConnectionStates ConnectionState { get; private set; }

		public EndPoint EndPoint { get; set; }
		public TimeSpan HeartbeatTimeout { get; set; }

		public bool ReconnectOnConnecting { get; set; }

		public event Action Connected;
		public event Action Disconnected;
		public event Action Reconnecting;
		public event Action Reconnected;

		public event Action<Exception> ConnectionError;

		public event Action<TResponse> NewMessage;

		public void Connect()
		{
			if (ConnectionState != ConnectionStates.Disconnected)
				throw new InvalidOperationException("Connection already connected.");

			this.LogInfo("Connection connecting...");

			try
			{
				// Registration comes first so the queue knows this processor before OnConnect
				// hands it the Connect item. If anything throws, the registration is undone.
				_queue.Register(this);

				if (ConnectionState != ConnectionStates.Reconnecting)
					ConnectionState = ConnectionStates.Connecting;

				OnConnect();
			}
			catch (Exception ex)
			{
				this.LogError("Connection connect error.", ex);

				_queue.UnRegister(this);
			}
		}

		public void Disconnect()
		{
			if (ConnectionState == ConnectionStates.Disconnected)
				throw new InvalidOperationException("Connection already disconnected.");

			this.LogInfo("Connection disconnecting...");

			try
			{
				_reconnectionTimer.Stop();

				// Disconnecting is the state OnDisconnected_Impl checks in order to finish with a
				// full shutdown instead of scheduling a reconnect.
				ConnectionState = ConnectionStates.Disconnecting;

				OnDisconnect();
			}
			catch (Exception ex)
			{
				this.LogError("Connection disconnect error.", ex);
			}
		}

		protected virtual void OnConnect()
		{
			_queue.Process(this, new QueueItem(QueueMessages.Connect));
		}

		protected virtual void OnDisconnect()
		{
			_queue.Process(this, new QueueItem(QueueMessages.Disconnect));
		}

		protected virtual void OnConnected()
		{
		}

		protected virtual void OnDisconnected()
		{
		}

		protected virtual void OnReconnecting()
		{
			_reconnectionTimer.Start();
		}

		protected virtual void OnConnectionError(Exception error)
		{
			OnError(error);
		}

		private void OnError(Exception error)
		{
			this.LogError("Connection client error: {0}", error.Message);

			if (ConnectionError != null)
				ConnectionError(error);
		}

		public void Send(TRequest request)
		{
			if (request == null)
				throw new ArgumentNullException("request");

			try
			{
				this.LogDebug("Connection client send request '{0}'", request);

				// Requests made while not Connected are dropped silently. Serializer or session
				// failures are logged rather than thrown, so callers get no signal that nothing
				// was sent.
				if (ConnectionState != ConnectionStates.Connected)
					return;

				var buffer = _requestSerializer.Serialize(request);

				_session.Send(buffer);
			}
			catch (Exception ex)
			{
				this.LogError("Connection client send error.", ex);
			}
		}

		private void OnConnect_Session()
		{
			_queue.Process(this, new QueueItem(QueueMessages.Connect_Session));
		}

		private void OnDisconnect_Session()
		{
			_queue.Process(this, new QueueItem(QueueMessages.Disconnect_Session));
		}

		private void OnException_Session(Exception error)
		{
			_queue.Process(this, new QueueItem(error));
		}

		private void OnNewData_Session(byte[] data)
		{
			// One received buffer can deserialize into several responses. Each becomes its own
			// queue item, so they are dispatched one at a time in the order returned.
			var responses = _responseSerializer.Deserialize(data);

			foreach (var response in responses)
			{
				_queue.Process(this, new QueueItem(response));
			}
		}

		void IQueueProcessor.Process(IQueueItem item)
		{
			OnProcess((QueueItem)item);
		}

		void IQueueProcessor.ProcessHeartbeat()
		{
			if (ConnectionState != ConnectionStates.Connected)
				return;

			// Example: with the default one-second timeout, a session last active 0.4 s ago is
			// left alone, while one idle for 1.5 s gets a ping.
			if (DateTime.Now - _session.LastActiveTime < HeartbeatTimeout)
				return;

			OnHeartbeat();
		}

		protected abstract INetworkSession CreateSession(EndPoint endPoint);

		private void OnProcess(QueueItem item)
		{
			this.LogDebug("Connection process '{0}'", item);

			switch (item.Type)
			{
				case QueueMessages.Connect:
					OnConnect_Impl();
					break;
				case QueueMessages.Connect_Session:
					OnConnected_Impl();
					break;
				case QueueMessages.Disconnect:
					OnDisconnect_Impl();
					break;
				case QueueMessages.Disconnect_Session:
					OnDisconnected_Impl();
					break;
				case QueueMessages.OnError:
					OnConnectionError(item.Error);
					break;
				case QueueMessages.OnMessage:
					OnNewData(item);
					break;
				default:
					throw new ArgumentOutOfRangeException();
			}
		}

		private void OnConnect_Impl()
		{
			if (_session != null)
			{
				this.LogWarn("Connection alread has a session.");
				return;
			}

			this.LogInfo("Connection is conneting to {0}", EndPoint);

			// A session is created per connection attempt from the current EndPoint. Its four
			// events are routed back into the queue through the _Session handlers.
			_session = CreateSession(EndPoint);

			_session.Opened += OnConnect_Session;
			_session.Closed += OnDisconnect_Session;
			_session.Error += OnException_Session;
			_session.NewData += OnNewData_Session;

			_session.Open();
		}

		private void OnConnected_Impl()
		{
			var previousState = ConnectionState;

			_reconnectionTimer.Stop();

			ConnectionState = ConnectionStates.Connected;

			OnConnected();

			this.LogInfo("Connection connected");

			// Connected fires only when the state before this connection equals
			// default(ConnectionStates), the enum's zero value. Any other prior state raises
			// Reconnected instead.
			if (previousState == default(ConnectionStates))
			{
				if (Connected != null)
					Connected.SafeInvoke();
			}
			else
			{
				if (Reconnected != null)
					Reconnected();
			}
		}

		private void OnDisconnect_Impl()
		{
			// Without a session there is nothing to close, so the Disconnect_Session item is
			// queued directly to run the same completion path.
			if (_session != null)
				_session.Close();
			else
				OnDisconnect_Session();
		}

		private void OnDisconnected_Impl()
		{
			// Handlers are detached and the session dropped before the next state is chosen. Late
			// events from the old session then no longer reach this client, and the next Connect
			// item can create a fresh session.
			if (_session != null)
			{
				_session.Opened -= OnConnect_Session;
				_session.Closed -= OnDisconnect_Session;
				_session.Error -= OnException_Session;
				_session.NewData -= OnNewData_Session;

				_session = null;
			}

			// The state at close time decides the outcome. Connecting with ReconnectOnConnecting
			// retries, and Connecting otherwise gives up. Disconnecting finishes a requested
			// shutdown. Any other state, such as Connected, is treated as a lost connection and
			// starts the reconnection timer.
			switch (ConnectionState)
			{
				case ConnectionStates.Connecting:
					if (ReconnectOnConnecting)
					{
						ConnectionState = ConnectionStates.Connecting;

						OnReconnecting();

						if (Reconnecting != null)
							Reconnecting();
					}
					else
					{
						ConnectionState = ConnectionStates.Disconnected;

						if (Disconnected != null)
							Disconnected.SafeInvoke();
					}
					break;
				case ConnectionStates.Disconnecting:
					OnDisconnected();

					ConnectionState = ConnectionStates.Disconnected;
					// Unregistering happens only on this requested-shutdown path. Afterwards the
					// state is Disconnected, so Connect may be called again.
					_queue.UnRegister(this);

					this.LogInfo("Connection disconnected");

					if (Disconnected != null)
						Disconnected.SafeInvoke();

					break;
				default:
					ConnectionState = ConnectionStates.Reconnecting;

					OnReconnecting();

					if (Reconnecting != null)
						Reconnecting();

					break;
			}
		}

		private void OnNewData(QueueItem item)
		{
			if (NewMessage != null)
				NewMessage(item.Message);

			// The argument is a TResponse, so this resolves to the abstract OnProcess(TResponse),
			// not the private OnProcess(QueueItem) dispatcher. NewMessage subscribers see each
			// response before the derived class does.
			OnProcess(item.Message);
		}

		private bool IsConnected()
		{
			return ConnectionState == ConnectionStates.Connected;
		}

		protected virtual void OnHeartbeat()
		{
			_session.Ping();
		}

		protected abstract void OnProcess(TResponse item);

		private enum QueueMessages
		{
			Connect,
			Connect_Session,
			Disconnect,
			Disconnect_Session,
			OnError,
			OnMessage
		}

		/// <summary>
		/// Carries one of three payloads, chosen by constructor: a bare message type, an exception
		/// (OnError) or a response (OnMessage). Fields not set by that constructor stay at their
		/// defaults.
		/// </summary>
		private sealed class QueueItem : IQueueItem
		{
			private readonly QueueMessages _type;
			private readonly TResponse _message;
			private readonly Exception _error;

			public QueueItem(QueueMessages type)
			{
				_type = type;
			}

			public QueueItem(Exception error)
			{
				_type = QueueMessages.OnError;
				_error = error;
			}

			public QueueItem(TResponse message)
			{
				_type = QueueMessages.OnMessage;
				_message = message;
			}

			public QueueMessages Type
			{
				get { return _type; }
			}

			public TResponse Message
			{
				get { return _message; }
			}

			public Exception Error
			{
				get { return _error; }
			}

			public override string ToString()
			{
				return _type == QueueMessages.OnMessage ? Message.ToString() : Type.ToString();
			}
		}
	}
}
