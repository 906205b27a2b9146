/*
 * Runs a SessionServer on loopback with LineSession, which treats each newline-ended ASCII line as
 * one message, and drives it with TcpClient. Each test reserves a free port by starting a
 * TcpListener on port 0, reading its port and stopping it, then gives that port to the server. The
 * server gets a factory that builds one session per accepted socket, plus a handler called for
 * each received line. The tests cover subscriptions, login followed by the client closing, and a
 * factory that throws.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using OBVENO.DataFeedsCore;
using OBVENO.DataFeedsCore.SessionServer;
using Xunit;

namespace Tests.DataFeeds
{
	/// <summary>A caller's session: one text line per message.</summary>
	public sealed class LineSession : SocketSession<string>
	{
		/// <summary>
		/// Called for each received line, together with the session it came in on.
		/// </summary>
		private readonly Action<LineSession, string> _handler;

		public LineSession(Socket socket, Action<LineSession, string> handler) : base(SessionInfoType.Adm, socket)
		{
			_handler = handler;
		}

		protected override void Process(SocketAsyncEventArgs e)
		{
			// Splits only the bytes of this receive on newlines, drops empty pieces, and passes
			// each line on in order.
			foreach (var line in Encoding.ASCII.GetString(e.Buffer, 0, e.BytesTransferred).Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries))
				_handler(this, line);
		}

		protected override void SetSendBuffer(ConcurrentQueue<string> queue, SocketAsyncEventArgs e)
		{
			var text = new StringBuilder();
			// Drains every queued message into one buffer, each followed by a newline, so several
			// Sends can go out in one write.
			while (queue.TryDequeue(out var message))
				text.Append(message).Append('\n');
			var bytes = Encoding.ASCII.GetBytes(text.ToString());
			e.SetBuffer(bytes, 0, bytes.Length);
		}

		/// <summary>
		/// Each receive reads at most 1024 bytes into a new array.
		/// </summary>
		protected override void SetReceiveBuffer(SocketAsyncEventArgs e) => e.SetBuffer(new byte[1024], 0, 1024);

		protected override void SendLogout(string reason = null) => Send("logout");
	}

	public class SessionServerTests
	{
		// Sessions accepted on loopback subscribe to keys; the subscription manager finds them.
		[Fact]
		public void SessionsSubscribeOverLoopback()
		{
			var subscriptions = new SubscriptionManager<string, LineSession>();
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			// Port 0 lets the OS pick a free port, and stopping the listener frees that port for
			// the server.
			var port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();

			var server = new SessionServer<LineSession, string>("test", (socket, handler) => new LineSession(socket, handler), (session, line) =>
			{
				// Add returns the sessions now subscribed to the key, so the count goes from 1 to
				// 2 when the second client also sends ES.
				var count = subscriptions.Add(line, session).Count();
				session.Send("ok " + line + " " + count);
			}) { Address = "127.0.0.1", Port = port };
			server.Start();
			Assert.Equal(ServerStates.Started, server.State);

			using (var one = new TcpClient("127.0.0.1", port))
			using (var two = new TcpClient("127.0.0.1", port))
			{
				var readOne = new StreamReader(one.GetStream());
				var readTwo = new StreamReader(two.GetStream());
				one.GetStream().Write(Encoding.ASCII.GetBytes("ES\n"), 0, 3);
				Assert.Equal("ok ES 1", readOne.ReadLine());
				two.GetStream().Write(Encoding.ASCII.GetBytes("ES\n"), 0, 3);
				Assert.Equal("ok ES 2", readTwo.ReadLine());

				var first = subscriptions.Get("ES").First();
				// Removing a session takes it off every key, so ES keeps one subscriber and the
				// removed session has no keys left.
				subscriptions.Remove(first);
				Assert.Single(subscriptions.Get("ES"));
				Assert.Empty(subscriptions.Get(first));
			}
			server.Stop();
			Assert.Equal(ServerStates.Stopped, server.State);
		}

		// A logged-in client that closes its socket ends its session.
		[Fact]
		public void ClosedClientEndsLoggedInSession()
		{
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			var port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();

			LineSession session = null;
			var server = new SessionServer<LineSession, string>("test", (socket, handler) => session = new LineSession(socket, handler), (s, line) =>
			{
				s.User = new User { Login = line };
				s.Send("ok");
			}) { Address = "127.0.0.1", Port = port };
			server.Start();

			using (var client = new TcpClient("127.0.0.1", port))
			{
				// The session is built on accept, so the test waits until it has started before
				// writing to it.
				Assert.True(SpinWait.SpinUntil(() => session?.State == ServerStates.Started, 5000));
				client.GetStream().Write(Encoding.ASCII.GetBytes("u1\n"), 0, 3);
				Assert.Equal("ok", new StreamReader(client.GetStream()).ReadLine());
				// Setting User in the line handler is expected to move the session to LoggedIn.
				Assert.Equal(ServerStates.LoggedIn, session.State);
			}
			// Disposing the client closes its socket, and the logged-in session is expected to
			// stop.
			Assert.True(SpinWait.SpinUntil(() => session.State == ServerStates.Stopped, 5000));
			server.Stop();
		}

		// A session that fails to start closes its client, and the server goes on accepting.
		[Fact]
		public void FailedSessionKeepsTheServerAccepting()
		{
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			var port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();

			var accepted = 0;
			// The first accept throws from the factory, and later accepts build sessions normally.
			var server = new SessionServer<LineSession, string>("test", (socket, handler) => ++accepted == 1 ? throw new IOException("gone") : new LineSession(socket, handler),
				(s, line) => s.Send("ok")) { Address = "127.0.0.1", Port = port };
			server.Start();

			using (var first = new TcpClient("127.0.0.1", port) { ReceiveTimeout = 5000 })
				Assert.Equal(0, first.GetStream().Read(new byte[1], 0, 1));
			using (var second = new TcpClient("127.0.0.1", port) { ReceiveTimeout = 5000 })
			{
				second.GetStream().Write(Encoding.ASCII.GetBytes("u\n"), 0, 2);
				Assert.Equal("ok", new StreamReader(second.GetStream()).ReadLine());
			}
			server.Stop();
		}
	}
}
