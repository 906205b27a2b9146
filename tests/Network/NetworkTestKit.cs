/*
 * Shared pieces for the network tests: a protobuf Note message, an echo server and a client that
 * push their events and messages into blocking collections, two separator-framed formatters, and
 * helpers for a free port and a timed take. Handlers raised on queue threads only add to the
 * collections, and the test thread reads them back in order through Next, so a missing event fails
 * after Wait instead of hanging the run.
 */
using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using ProtoBuf;
using Utils.Common.Network.Client;
using Utils.Common.Network.Serialization;
using Utils.Common.Network.Server;
using Utils.Common.Network.Sessions;
using Utils.Common.Network.Sessions.Sockets;
using Utils.Common.Queue;

namespace Tests.Network
{
	[ProtoContract]
	public sealed class Note
	{
		[ProtoMember(1)]
		public string Text { get; set; }

		public override string ToString() => Text;
	}

	/// <summary>
	/// The caller's part: a TCP server answering every note with "echo:" + text.
	/// </summary>
	public sealed class EchoServer<TFormatter> : SocketServer<Note, TFormatter>
		where TFormatter : IDataFormatter, new()
	{
		public readonly BlockingCollection<INetworkSession> Opened = new BlockingCollection<INetworkSession>();
		public readonly BlockingCollection<INetworkSession> Closed = new BlockingCollection<INetworkSession>();

		public EchoServer(INetworkSerializer<Note> serializer)
			: base(new SingleThreadQueue(), serializer)
		{
			SessionOpened += Opened.Add;
			SessionClosed += Closed.Add;
			// Replies on the session the note came from, with "echo:" before its text.
			NewMessage += (session, note) => Send(session, new Note { Text = "echo:" + note.Text });
		}
	}

	/// <summary>
	/// The caller's part: a client whose sessions are made by the given factory.
	/// </summary>
	public sealed class NoteClient : Client<Note>
	{
		/// <summary>
		/// Lets each test pick the session type per client, such as WebSocketSession, without
		/// another subclass.
		/// </summary>
		private readonly Func<EndPoint, INetworkSession> _createSession;
		public readonly BlockingCollection<string> Events = new BlockingCollection<string>();
		public readonly BlockingCollection<Note> Received = new BlockingCollection<Note>();

		public NoteClient(INetworkSerializer<Note> serializer, Func<EndPoint, INetworkSession> createSession)
			: base(new SingleThreadQueue(), serializer)
		{
			_createSession = createSession;
			Connected += () => Events.Add("connected");
			Reconnecting += () => Events.Add("reconnecting");
			Reconnected += () => Events.Add("reconnected");
			Disconnected += () => Events.Add("disconnected");
			NewMessage += Received.Add;
		}

		protected override INetworkSession CreateSession(EndPoint endPoint) => _createSession(endPoint);

		/// <summary>
		/// Left empty; received notes are collected through the NewMessage handler instead.
		/// </summary>
		protected override void OnProcess(Note item)
		{
		}
	}

	/// <summary>
	/// The caller hands SeparatorFormatter its separator: MarkFormatter ends frames with 0xFF, a byte
	/// that neither UTF-8 text nor these protobuf notes contain; CrLfFormatter with "\r\n".
	/// </summary>
	public abstract class SeparatedFormatter : IDataFormatter
	{
		private readonly SeparatorFormatter _inner;

		/// <summary>
		/// Framing lives entirely in one SeparatorFormatter built from the subclass's bytes; every
		/// member below only forwards to it.
		/// </summary>
		protected SeparatedFormatter(params byte[] separator) => _inner = new SeparatorFormatter(separator);

		public int RemainingSize => _inner.RemainingSize;
		public int OffsetDelta => _inner.OffsetDelta;
		public byte[] Parse(byte[] buffer, int offset, int currentOffset, int size) => _inner.Parse(buffer, offset, currentOffset, size);
		public byte[] Format(byte[] buffer) => _inner.Format(buffer);
	}

	public sealed class MarkFormatter : SeparatedFormatter { public MarkFormatter() : base(0xFF) { } }

	public sealed class CrLfFormatter : SeparatedFormatter { public CrLfFormatter() : base(13, 10) { } }

	public static class NetworkTestKit
	{
		/// <summary>
		/// Bound for every Next call: long enough for a slow machine, short enough that a lost
		/// message fails the test.
		/// </summary>
		public static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);

		public static int FreePort()
		{
			// Port 0 makes the OS choose an unused port, which is read back and released for the
			// test to bind.
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			var port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			return port;
		}

		public static T Next<T>(this BlockingCollection<T> items)
		{
			// TryTake blocks until an item arrives or Wait passes; on a timeout it throws instead
			// of returning a default item.
			if (!items.TryTake(out var item, Wait))
				throw new TimeoutException("Nothing arrived in time.");
			return item;
		}
	}
}
