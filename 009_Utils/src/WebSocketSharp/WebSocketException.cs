/*
 * An exception that carries a close status code. Every internal constructor chains into the
 * three-argument one, which defaults the code to Abnormal and, when no message is given, takes the
 * message from the code.
 */
using System;

namespace WebSocketSharp
{
    /// <summary>
    /// The exception thrown when a <see cref="Net.WebSockets.WebSocket" /> gets a fatal error.
    /// </summary>
    public class WebSocketException : Exception
    {
        #region Private Fields

        private CloseStatusCode _code;

        #endregion

        #region Internal Constructors

        /// <summary>
        /// Parameterless form: code Abnormal, message taken from that code, no inner exception.
        /// </summary>
        internal WebSocketException()
            : this(CloseStatusCode.Abnormal, null, null)
        {
        }

        internal WebSocketException(Exception innerException)
            : this(CloseStatusCode.Abnormal, null, innerException)
        {
        }

        /// <summary>
        /// A message without a code still gets Abnormal as its code.
        /// </summary>
        internal WebSocketException(string message)
            : this(CloseStatusCode.Abnormal, message, null)
        {
        }

        /// <summary>
        /// Code-only form: the message comes from code.GetMessage().
        /// </summary>
        internal WebSocketException(CloseStatusCode code)
            : this(code, null, null)
        {
        }

        internal WebSocketException(string message, Exception innerException)
            : this(CloseStatusCode.Abnormal, message, innerException)
        {
        }

        internal WebSocketException(CloseStatusCode code, Exception innerException)
            : this(code, null, innerException)
        {
        }

        internal WebSocketException(CloseStatusCode code, string message)
            : this(code, message, null)
        {
        }

        /// <summary>
        /// A null message falls back to code.GetMessage(); a non-null message, even an empty one,
        /// is kept as given.
        /// </summary>
        internal WebSocketException(CloseStatusCode code, string message, Exception innerException)
            : base(message ?? code.GetMessage(), innerException)
        {
            // This is the only place _code is assigned, so Code cannot change after construction.
            _code = code;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the status code indicating the cause of the exception.
        /// </summary>
        public CloseStatusCode Code
        {
            get
            {
                return _code;
            }
        }

        #endregion
    }
}
