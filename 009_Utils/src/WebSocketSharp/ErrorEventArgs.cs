/*
 * Carries an error message and, when available, the exception behind it to WebSocket error
 * handlers; the single-argument constructor leaves Exception null.
 */
using System;

namespace WebSocketSharp
{
	public class ErrorEventArgs : EventArgs
	{
		#region Private Fields

		Exception _exception;
		string    _message;

		#endregion

		#region Internal Constructors

		internal ErrorEventArgs (string message)
			: this (message, null)
		{
		}

		internal ErrorEventArgs (string message, Exception exception)
		{
			_message = message;
			_exception = exception;
		}

		#endregion

		#region Public Properties

		public Exception Exception {
			get {
				return _exception;
			}
		}

		public string Message {
			get {
				return _message;
			}
		}

		#endregion
	}
}
