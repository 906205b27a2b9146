/*
 * Common base for the settings serialization and deserialization exceptions, with the three
 * standard constructor forms.
 */
using System;

namespace Utils.Common.Settings.Exceptions
{
	public class SettingsException : Exception
	{
		public SettingsException(string message, Exception innerException)
			: base(message, innerException)
		{
		}

		public SettingsException(string message)
			: base(message)
		{
		}

		public SettingsException()
		{
		}
	}
}
