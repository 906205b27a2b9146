/*
 * Runs an echo WebSocketServer and a NoteClient that uses WebSocketSession on a free loopback
 * port, both on one JsonSerializer for Note, and follows one session from connect through an
 * echoed note to disconnect. Client and server events are each read in turn from their
 * collections, so every step waits for both sides before the next starts.
 */
using System;
using System.Net;
using Utils.Common.Network.Serialization;
using Utils.Common.Network.Server;
using Utils.Common.Network.Sessions;
using Utils.Common.Queue;
using Xunit;

namespace Tests.Network
{
	/// <summary>
	/// WebSocketServer and the WebSocketSession client on loopback.
	/// </summary>
	public class WebSocketMessagingTests
	{
		private sealed class EchoWebSocketServer : WebSocketServer<Note, Note>
		{
			public readonly System.Collections.Concurrent.BlockingCollection<string> Events = new System.Collections.Concurrent.BlockingCollection<string>();

			public EchoWebSocketServer(INetworkSerializer<Note> serializer)
				: base(new SingleThreadQueue(), serializer, serializer)
			{
				SessionOpened += s => Events.Add("opened");
				SessionClosed += s => Events.Add("closed");
				NewMessage += (session, note) => Send(session, new Note { Text = "echo:" + note.Text });
			}
		}

		[Fact]
		public void ExchangesMessagesAndCloses()
		{
			var wire = new JsonSerializer<Note>();
			var endPoint = new IPEndPoint(IPAddress.Loopback, NetworkTestKit.FreePort());
			var server = new EchoWebSocketServer(wire) { EndPoint = endPoint };
			var client = new NoteClient(wire, ep => new WebSocketSession(ep)) { EndPoint = endPoint };
			server.Start();
			try
			{
				client.Connect();
				Assert.Equal("connected", client.Events.Next());
				Assert.Equal("opened", server.Events.Next());

				client.Send(new Note { Text = "hello" });
				Assert.Equal("echo:hello", client.Received.Next().Text);

				client.Disconnect();
				Assert.Equal("disconnected", client.Events.Next());
				Assert.Equal("closed", server.Events.Next());
			}
			finally
			{
				// Stop runs even when an assertion or a Next timeout throws, so the listener on
				// the port does not outlive the test.
				server.Stop();
			}
		}
	}
}
