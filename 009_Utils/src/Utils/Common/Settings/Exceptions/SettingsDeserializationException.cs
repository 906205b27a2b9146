/*
 * Marks a failure while reading settings data. The single-argument constructor reads its inner
 * exception's Message, so that argument must not be null.
 */
using System;

namespace Utils.Common.Settings.Exceptions
{
	public class SettingsDeserializationException : SettingsException
	{
		public SettingsDeserializationException(string message, Exception innerException)
			: base(message, innerException)
		{ 
		}

		public SettingsDeserializationException(Exception innrtException)
			: base(innrtException.Message, innrtException)
		{
		}
	}
}
