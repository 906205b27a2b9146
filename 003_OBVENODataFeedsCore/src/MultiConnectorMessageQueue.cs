namespace OBVENO.DataFeedsCore
{
	using System;
	using System.Collections.Generic;

	using Utils.Common.Logging;
	using Utils.Common.Collections;

	/// <summary>
	/// Очередь сообщений с одной обработкой, но с множеством подключений.
	/// </summary>
	/// <typeparam name="TMessage">Тип сообщения.</typeparam>
	/// <remarks>
	/// Создать <see cref="MultiConnectorMessageQueue{TMessage}"/>.
	/// </remarks>
	public sealed class MultiConnectorMessageQueue<TMessage>() : BaseMessageQueue<TMessage, Tuple<IDataFeedConnector, TMessage>>
	{
		/// <summary>
		/// Each connector has one handler, and all connectors share one processing loop through
		/// this map.
		/// </summary>
		private readonly Dictionary<IDataFeedConnector, Action<TMessage>> _connectors = [];

		/// <summary>
		/// Создать сообщение для обработки.
		/// </summary>
		/// <param name="connector">Подключение.</param>
		/// <param name="message">Сообщение.</param>
		/// <returns>Сообщение для обработки.</returns>
		protected override Tuple<IDataFeedConnector, TMessage> CreateItem(IDataFeedConnector connector, TMessage message) => Tuple.Create(connector, message);

		/// <summary>
		/// Вызывается при подключении подключения.
		/// </summary>
		/// <param name="connector">Подключение.</param>
		/// <param name="handler">Обработчик сообщения.</param>
		protected override void OnStart(IDataFeedConnector connector, Action<TMessage> handler)
		{
			// A second start for the same connector keeps the first handler and only logs a
			// warning.
			if (_connectors.ContainsKey(connector))
				this.LogWarn("Data feed connector already exists.");
			else
				_connectors.Add(connector, handler);
		}

		/// <summary>
		/// Вызывается при отключении подключения.
		/// </summary>
		/// <param name="connector">Подключение.</param>
		/// <returns><see langword="true"/>, если подключений больше не осталось, иначе, <see langword="false"/>.</returns>
		protected override bool OnStop(IDataFeedConnector connector)
		{
			// Removing a connector that is not registered does nothing, but the emptiness check
			// still runs.
			_connectors.Remove(connector);
			// True only when the last connector has gone, which tells the base queue it can stop
			// processing.
			return _connectors.Count == 0;
		}

		/// <summary>
		/// Обработать сообщение.
		/// </summary>
		/// <param name="item">Коннектор с сообщением.</param>
		protected override void OnProcess(Tuple<IDataFeedConnector, TMessage> item)
		{
			var connector = item.Item1;
			var message = item.Item2;
			// A message can still be queued after its connector has stopped; then no handler is
			// found and the message is dropped with a warning.
			var handler = _connectors.TryGetValue(connector);

			if (handler != null)
				handler(message);
			else
				this.LogWarn("Data feed not found.");
		}
	}
}
