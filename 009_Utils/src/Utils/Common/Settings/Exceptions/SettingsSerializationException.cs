/*
 * Marks a failure while writing settings data. The single-argument constructor copies the inner
 * exception's message.
 */
using System;

namespace Utils.Common.Settings.Exceptions
{
	public class SettingsSerializationException : SettingsException
	{
		public SettingsSerializationException(string message, Exception innerException)
			: base(message, innerException)
		{
		}

		public SettingsSerializationException(Exception innerException)
			: base(innerException.Message, innerException)
		{
		}
	}
}
