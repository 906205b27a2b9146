namespace OBVENO.DataFeedsCore
{
	using System;

	using Utils.Common.Logging;

	/// <summary>
	/// A message queue kept per connector. Start attaches a handler, and Heartbeat fires according
	/// to HeartbeatTimeout.
	/// </summary>
	public interface IMessageQueue<TMessage> : ILoggerSource
	{
		TimeSpan HeartbeatTimeout { get; set; }

		event Action Heartbeat;

		void Enqueue(IDataFeedConnector connector, TMessage message);

		/// <summary>
		/// Runs the action on the queue's worker thread, in turn with the messages.
		/// </summary>
		void Enqueue(IDataFeedConnector connector, Action action);

		void Start(IDataFeedConnector connector, Action<TMessage> handler);

		void Stop(IDataFeedConnector connector);
	}
}
