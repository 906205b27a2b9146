#region Using Directives
using System;
#endregion

namespace Utils.Common.Serialization
{
	/// <summary>
	/// Provides data for handlers of deserialization errors.
	/// </summary>
	public class DeserializeErrorEventArgs : EventArgs
	{
		private readonly Exception _error;

		private bool _handled;

		/// <summary>
		/// Initializes a new instance of the <see cref="DeserializeErrorEventArgs"/> class.
		/// </summary>
		/// <param name="error">The exception occurred during deserialization. It may be general or from the inner stream.</param>
		public DeserializeErrorEventArgs(Exception error)
		{
			// Error is never null, so handlers can read it without checking.
			if (error == null)
				throw new ArgumentNullException(nameof(error));

			_error = error;
		}

		/// <summary>
		/// Gets an exception occurred during deserialization. It may be general or an exception from the inner stream.
		/// </summary>
		public Exception Error => _error;

		/// <summary>
		/// Gets or sets a value indicating whether the deserializer should ignore the exception.
		/// </summary>
		public bool Handled
		{
			get { return _handled; }
			// Handled starts false; a handler must set it to true for the error to count as
			// ignored.
			set { _handled = value; }
		}
	}
}
