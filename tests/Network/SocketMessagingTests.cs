/*
 * Runs an echo server and a note client over loopback: each note sent comes back with "echo:" in
 * front. The theory maps a formatter name and a serializer name to a Run<TFormatter> call that
 * covers sending, idle pings, a reconnect after the server drops the session, and a disconnect.
 * The other test writes raw bytes over a TcpClient to check that a "\r\n" separator split across
 * reads still frames each message.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Utils.Common.Network.Serialization;
using Utils.Common.Network.Sessions.Sockets;
using Xunit;

namespace Tests.Network
{
	/// <summary>
	/// SocketServer and Client on loopback through each data formatter and serializer.
	/// </summary>
	public class SocketMessagingTests
	{
		// Each formatter once, each serializer at least once.
		[Theory]
		[InlineData("dynamic", "json")]
		[InlineData("fixed", "protobuf")]
		[InlineData("separator", "json")]
		public void ExchangesPingsReconnectsAndDisconnects(string formatter, string serializer)
		{
			// Any serializer name other than "json" gets the protobuf serializer.
			INetworkSerializer<Note> wire = serializer == "json" ? new JsonSerializer<Note>() : new ProtobufSerializer<Note>();
			// Any formatter name other than "dynamic" or "fixed" falls to MarkFormatter; that is
			// the "separator" case.
			switch (formatter)
			{
				case "dynamic": Run<DynamicHeaderDataFormatter>(wire); break;
				case "fixed": Run<FixedHeaderDataFormatter>(wire); break;
				default: Run<MarkFormatter>(wire); break;
			}
		}

		// A "\r\n" separator split across two reads: the carried "\r" completes on the next read.
		[Fact]
		public void SeparatorSplitAcrossReadsLosesNothing()
		{
			var endPoint = new IPEndPoint(IPAddress.Loopback, NetworkTestKit.FreePort());
			var server = new EchoServer<CrLfFormatter>(new JsonSerializer<Note>()) { EndPoint = endPoint };
			server.Start();
			try
			{
				using (var tcp = new TcpClient { ReceiveTimeout = 10000 })
				{
					tcp.Connect(endPoint);
					var stream = tcp.GetStream();
					// The first piece ends with "\r" and the next starts with "\n", so each
					// separator straddles two writes; the 200 ms sleep lets the server read them
					// apart.
					foreach (var piece in new[] { "{\"Text\":\"a\"}\r", "\n{\"Text\":\"b\"}\r", "\n" })
					{
						var bytes = Encoding.UTF8.GetBytes(piece);
						stream.Write(bytes, 0, bytes.Length);
						Thread.Sleep(200);
					}
					var reader = new StreamReader(stream);
					// The 10 s ReceiveTimeout bounds these reads if no echo arrives.
					Assert.EndsWith("\"Text\":\"echo:a\"}", reader.ReadLine());
					Assert.EndsWith("\"Text\":\"echo:b\"}", reader.ReadLine());
				}
			}
			finally
			{
				server.Stop();
			}
		}

		private static void Run<TFormatter>(INetworkSerializer<Note> wire) where TFormatter : IDataFormatter, new()
		{
			var endPoint = new IPEndPoint(IPAddress.Loopback, NetworkTestKit.FreePort());
			// With a 100 ms heartbeat on both sides, the 600 ms idle pause below spans several
			// ping periods.
			var server = new EchoServer<TFormatter>(wire) { EndPoint = endPoint, HeartbeatTimeout = TimeSpan.FromMilliseconds(100) };
			var client = new NoteClient(wire, ep => new SocketSession(ep, new TFormatter()))
			{
				EndPoint = endPoint,
				HeartbeatTimeout = TimeSpan.FromMilliseconds(100)
			};
			server.Start();
			try
			{
				client.Connect();
				Assert.Equal("connected", client.Events.Next());
				// The cast gives access to the session's byte counters used in the ping check.
				var session = (SocketSession)server.Opened.Next();

				// A short note and one longer than the 8 KB receive buffer.
				var longText = new string('x', 20000);
				client.Send(new Note { Text = "a" });
				client.Send(new Note { Text = longText });
				Assert.Equal("echo:a", client.Received.Next().Text);
				Assert.Equal("echo:" + longText, client.Received.Next().Text);

				// Idle: both sides ping; the stream stays whole and the session open.
				var sent = session.SentBytes;
				var received = session.ReceivedBytes;
				Thread.Sleep(600);
				Assert.True(session.SentBytes > sent && session.ReceivedBytes > received, "no pings");
				client.Send(new Note { Text = "b" });
				Assert.Equal("echo:b", client.Received.Next().Text);
				Assert.Equal(0, server.Closed.Count);

				// The server drops the session: the client reconnects on its own.
				server.Close(session);
				// The client must report reconnecting then reconnected before the server opens a
				// second session.
				Assert.Same(session, server.Closed.Next());
				Assert.Equal("reconnecting", client.Events.Next());
				Assert.Equal("reconnected", client.Events.Next());
				var second = server.Opened.Next();
				client.Send(new Note { Text = "c" });
				Assert.Equal("echo:c", client.Received.Next().Text);

				client.Disconnect();
				Assert.Equal("disconnected", client.Events.Next());
				// Disconnect closes the second session, not the first.
				Assert.Same(second, server.Closed.Next());
			}
			finally
			{
				server.Stop();
			}
		}
	}
}
