using System;

namespace Utils.Common.Logging
{
	/// <summary>
	/// Представляет описание информационной записи.
	/// </summary>
	public class LoggerItem
	{
		private readonly DateTime _date;
		private readonly LoggingLevel _level;
		private readonly string _message;
		private readonly string _source;

		/// <summary>
		/// Создает информационную запись.
		/// </summary>
		/// <param name="time">Время создания информационной записи.</param>
		/// <param name="loggingLevel">Уровень серьезности информационной записи.</param>
		/// <param name="message">Текст информационной записи.</param>
		/// <param name="source">Источник информационной записи.</param>
		public LoggerItem(DateTime time, LoggingLevel loggingLevel, string message, string source)
		{
			// Message and source are required; time and level can take any value.
			if (message == null)
				throw new ArgumentNullException(nameof(message));

			if (source == null)
				throw new ArgumentNullException(nameof(source));

			_date = time;
			_message = message;
			_source = source;
			_level = loggingLevel;
		}

		/// <summary>
		/// Records the entry with local time, not UTC.
		/// </summary>
		public LoggerItem(LoggingLevel loggingLevel, string message, string source)
			: this(DateTime.Now, loggingLevel, message, source)
		{
		}

		/// <summary>
		/// Возвращает время, когда информационная запись была создана.
		/// </summary>
		public DateTime Time
		{
			// Time, level, message and source are all readonly, so an entry cannot change after it
			// is built.
			get { return _date; }
		}

		/// <summary>
		/// Уровень серьезности информационной записи.
		/// </summary>
		public LoggingLevel LogLevel
		{
			get { return _level; }
		}

		/// <summary>
		/// Источник информационной записи.
		/// </summary>
		public string Source
		{
			get { return _source; }
		}

		/// <summary>
		/// Текст информационной записи.
		/// </summary>
		public string Message
		{
			get { return _message; }
		}
	}
}
