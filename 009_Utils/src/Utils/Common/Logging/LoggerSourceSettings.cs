using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace Utils.Common.Logging
{
	/// <summary>
	/// Представляет настройки источника логгирования.
	/// </summary>
	public class LoggerSourceSettings
	{
		/// <summary>
		/// Имя сервиса настроек.
		/// </summary>
		public const string Key = "Logger";

		/// <summary>
		/// Значение, показывающее, что данные были изменены.
		/// </summary>
		private bool _isChanged;

		/// <summary>
		/// Данные об уровне серьезности записей.
		/// </summary>
		private LoggingLevel _level;

		/// <summary>
		/// Идентификатор логгера.
		/// </summary>
		private Guid _id;

		/// <summary>
		/// Имя источника.
		/// </summary>
		private string _name;

		/// <summary>
		/// Настройки дочерних объектов для логгера.
		/// </summary>
		private IEnumerable<LoggerSourceSettings> _children;

		/// <summary>
		/// Создает объект.
		/// </summary>
		public LoggerSourceSettings()
		{
			// Setting the level here, through the property, sets IsChanged to true on every new
			// object.
			LoggingLevel = LoggingLevel.Info;
			ChildLoggerSources = Enumerable.Empty<LoggerSourceSettings>();
		}

		/// <summary>
		/// Возвращает или задает значение, показывающее, что данные были изменены.
		/// </summary>
		[JsonIgnore]
		public bool IsChanged
		{
			get { return _isChanged; }
			set { _isChanged = value; }
		}

		/// <summary>
		/// Возвращает или задает идентификатор логгера.
		/// </summary>
		public Guid LoggerId
		{
			get { return _id; }
			set { _id = value; }
		}

		/// <summary>
		/// Возвращает или задает имя источника.
		/// </summary>
		public string LoggerName
		{
			get { return _name; }
			set { _name = value; }
		}

		/// <summary>
		/// Возвращает или задает данные об уровне серьезности записей.
		/// </summary>
		public LoggingLevel LoggingLevel
		{
			get { return _level; }
			set
			{
				// Assigning the current value again does not mark the object as changed.
				if (_level == value)
					return;

				_level = value;
				IsChanged = true;
			}
		}

		/// <summary>
		/// Возвращает или задает настройки дочерних объектов для логгера.
		/// </summary>
		public IEnumerable<LoggerSourceSettings> ChildLoggerSources
		{
			get { return _children; }
			set { _children = value; }
		}
	}
}
