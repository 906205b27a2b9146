/*
 * Tries a utility library step by step. It writes a daily log file with a console listener, saves
 * and loads a settings object by name, and runs a socket echo server and client on a loopback
 * port. Client and server put what happens into blocking collections, and Main reads them with a
 * ten-second timeout, keeping the steps in order. Finally it counts the lines of the newest log
 * file.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Utils.Common.Logging;
using Utils.Common.Network.Client;
using Utils.Common.Network.Serialization;
using Utils.Common.Network.Server;
using Utils.Common.Network.Sessions;
using Utils.Common.Network.Sessions.Sockets;
using Utils.Common.Queue;
using Utils.Common.Settings;

namespace UtilsExample
{
	public sealed class Note
	{
		public string Text { get; set; }
	}

	public sealed class WindowSettings
	{
		public string Title { get; set; }
		public int Width { get; set; }
		public string[] Symbols { get; set; }
	}

	/// <summary>The caller's server: answers every note with "echo:" + its text.</summary>
	public sealed class EchoServer : SocketServer<Note, DynamicHeaderDataFormatter>
	{
		/// <summary>
		/// Filled by the server's event handlers; Main takes from it to wait for those events.
		/// </summary>
		public readonly BlockingCollection<string> Events = new BlockingCollection<string>();

		public EchoServer() : base(new SingleThreadQueue(), new JsonSerializer<Note>())
		{
			SessionClosed += session => Events.Add("session closed");
			NewMessage += (session, note) => Send(session, new Note { Text = "echo:" + note.Text });
		}
	}

	/// <summary>The caller's client: one socket session with the same framing as the server.</summary>
	public sealed class NoteClient : Client<Note>
	{
		public readonly BlockingCollection<string> Events = new BlockingCollection<string>();

		public NoteClient() : base(new SingleThreadQueue(), new JsonSerializer<Note>())
		{
			Connected += () => Events.Add("connected");
			Disconnected += () => Events.Add("disconnected");
		}

		protected override INetworkSession CreateSession(EndPoint endPoint) => new SocketSession(endPoint, new DynamicHeaderDataFormatter());

		/// <summary>
		/// Each reply's text goes into Events, so Main sees "echo:" plus what it sent.
		/// </summary>
		protected override void OnProcess(Note item) => Events.Add(item.Text);
	}

	public sealed class ConsoleListener : ILoggerListener
	{
		public void Add(LoggerItem item) => Console.WriteLine($"log       [{item.LogLevel}] {item.Source}: {item.Message}");
	}

	public static class Program
	{
		/// <summary>
		/// Returns the next event or throws TimeoutException after 10 seconds, so a missing reply
		/// ends the run instead of hanging it.
		/// </summary>
		private static string Next(BlockingCollection<string> items) =>
			items.TryTake(out var item, TimeSpan.FromSeconds(10)) ? item : throw new TimeoutException("Nothing arrived in time.");

		public static void Main()
		{
			var root = Path.Combine(Path.GetTempPath(), "UtilsExample");
			var logFolder = Path.Combine(root, "log");

			// Logging: a log file per day (earlier runs' files roll to backups), and a listener that gets every item.
			var logger = new Logger(logFolder, "example");
			logger.AddListener(new ConsoleListener());
			var app = new FakeLoggerSource(logger, "Example");
			app.LogInfo("started in {0}", root);

			// Settings: save a settings object into a file storage and load it back.
			var settings = new SettingsGroup(new FileSettingsStorage(Path.Combine(root, "settings"), "json"));
			settings.Save("main", new WindowSettings { Title = "Chart", Width = 1280, Symbols = new[] { "ES", "NQ" } });
			var loaded = settings.Load<WindowSettings>("main");
			Console.WriteLine($"settings  {string.Join(", ", settings.GetNames())} -> {loaded.Title} {loaded.Width}px [{string.Join(", ", loaded.Symbols)}]");

			// Messaging: an echo server and a client on a free loopback port; both log under the logger.
			var listener = new TcpListener(IPAddress.Loopback, 0);
			// Port 0 lets the system pick a free port; the listener is stopped at once so the
			// server can bind that port.
			listener.Start();
			var endPoint = new IPEndPoint(IPAddress.Loopback, ((IPEndPoint)listener.LocalEndpoint).Port);
			listener.Stop();
			var server = new EchoServer { EndPoint = endPoint }.SetParentLoggerSource(app);
			var client = new NoteClient { EndPoint = endPoint }.SetParentLoggerSource(app);
			// The server starts before the client connects, and the first client event read is the
			// connection.
			server.Start();
			client.Connect();
			Console.WriteLine($"client    {Next(client.Events)} to {endPoint}");
			foreach (var text in new[] { "buy ES 2", "sell NQ 1", "flat" })
			{
				client.Send(new Note { Text = text });
				// Each send waits for its echo before the next, so replies match sends in order.
				Console.WriteLine($"client    sent \"{text}\", got \"{Next(client.Events)}\"");
			}
			client.Disconnect();
			Console.WriteLine($"client    {Next(client.Events)}");
			Console.WriteLine($"server    {Next(server.Events)}");
			server.Stop();

			// Takes the most recently written log file, since earlier runs may have left others.
			var logFile = new DirectoryInfo(logFolder).GetFiles("example_*.log").OrderBy(f => f.LastWriteTimeUtc).Last();
			// FileShare.ReadWrite allows reading while the logger may still hold the file open;
			// only non-empty lines are counted.
			using (var reader = new StreamReader(logFile.Open(FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
				Console.WriteLine($"log file  {logFile.FullName}: {reader.ReadToEnd().Split('\n').Count(l => l.Length > 0)} lines");
		}
	}
}
