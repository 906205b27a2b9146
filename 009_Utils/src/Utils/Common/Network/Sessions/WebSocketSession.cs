namespace Utils.Common.Network.Sessions
{
	using System;
	using System.Net;
	using WebSocketSharp;
	using ErrorEventArgs = WebSocketSharp.ErrorEventArgs;

	public class WebSocketSession : NetworkSession
	{
		WebSocket socket;
		bool isAlive;

		public WebSocketSession(EndPoint endPoint)
			: base(endPoint)
		{
		}

		public override bool IsAlive => isAlive;

		protected override void OnOpen()
		{
			var uri = $"ws://{this.EndPoint}";
			this.socket = new WebSocket(uri) { Log = { Output = this.OnLogOutput } };
			this.socket.OnOpen += this.OnOpen;
			this.socket.OnClose += this.OnClose;
			this.socket.OnError += this.OnError;
			this.socket.OnMessage += this.OnMessage;
			this.socket.Connect();
		}

		protected override void OnClose()
		{
			this.socket?.Close();
		}

		protected override bool OnSend(byte[] data)
		{
			try
			{
				if (this.socket == null)
					throw new InvalidOperationException("Сокет освобожден.");

				// If the socket is not open, the data is dropped and the call still returns true;
				// only a released socket or a throwing send returns false.
				if (socket.ReadyState == WebSocketState.Open)
					this.socket.Send(data);

				return true;
			}
			catch (Exception e)
			{
				this.RaiseError(e);
				return false;
			}
		}

		protected override bool OnPing()
		{
			// A missing socket counts as dead, and IsAlive keeps this result until the next ping.
			this.isAlive = this.socket?.Ping() ?? false;
			return this.isAlive;
		}

		#region Socket.

		void OnOpen(object sender, EventArgs e)
		{
			this.RaiseOpened();
		}
		void OnClose(object sender, CloseEventArgs e)
		{
			this.RaiseClosed();
			// Dropping the socket makes later sends raise an error and later pings report false.
			this.socket = null;
		}
		void OnError(object sender, ErrorEventArgs e)
		{
			var error = e.Exception == null ? new Exception(e.Message) : new Exception(e.Message, e.Exception);
			this.RaiseError(error);
			// Close is called only on an open socket, so an error raised while connecting or
			// closing does not close it again.
			if (this.socket != null && this.socket.ReadyState == WebSocketState.Open)
				this.socket.Close();
		}
		void OnMessage(object sender, MessageEventArgs e)
		{
			this.RaiseNewData(e.RawData);
		}

		void OnLogOutput(LogData data, string file)
		{
		}

		#endregion
	}
}
