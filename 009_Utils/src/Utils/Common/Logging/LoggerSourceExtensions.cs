using System;

namespace Utils.Common.Logging
{
	/// <summary>
	/// Представляет методы-расширения для функционирования источников логгирования.
	/// </summary>
	public static class LoggerSourceExtensions
	{
		/// <summary>
		/// Назначает родительский объект источнику информации в логгере.
		/// </summary>
		/// <typeparam name="TTarget">Тип источника информации.</typeparam>
		/// <param name="targetSource">Источник информации.</param>
		/// <param name="parentSource">Родительский объект.</param>
		/// <returns>Источник информации в логгере.</returns>
		public static TTarget SetParentLoggerSource<TTarget>(this TTarget targetSource, ILoggerSource parentSource) where TTarget : ILoggerSource
		{
			if (targetSource == null)
				throw new ArgumentNullException(nameof(targetSource));

			// The parent is assigned even if it is null. Settings are copied only when both
			// objects have settings and the parent's settings contain an entry for this LoggerId.
			targetSource.ParentLoggerSource = parentSource;

			var parentSettings = parentSource as ISettingsSource<LoggerSourceSettings>;
			if (parentSettings != null)
			{
				var settings = targetSource as ISettingsSource<LoggerSourceSettings>;

				if (settings != null)
				{
					// Entries are looked up by LoggerId, not by name, so the id must stay the same
					// between runs for saved settings to apply.
					var loggerSettings = parentSettings.SearchSettingsById(targetSource.LoggerId);

					if (loggerSettings != null)
						settings.SetSourceSettings(loggerSettings);
				}
			}

			return targetSource;
		}
	}
}
