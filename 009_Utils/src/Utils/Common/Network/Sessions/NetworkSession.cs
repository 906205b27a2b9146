using System;
using System.Net;

namespace Utils.Common.Network.Sessions {
    /// <summary>
    /// Represents a network session.
    /// </summary>
    public abstract class NetworkSession : INetworkSession {
        private readonly EndPoint endPoint;
        /// <summary>
        /// Stays DateTime.MinValue until Open and is set back to it by Close. Otherwise it holds
        /// the local time (DateTime.Now) of the last open, successful send or ping, or received
        /// data.
        /// </summary>
        private DateTime lastActiveTime;
        /// <summary>
        /// Backing fields for the events below. The accessors replace them only through
        /// Interlocked.CompareExchange.
        /// </summary>
        private Action opened;
        private Action closed;
        private Action<Exception> error;
        private Action<byte[]> newData;

        /// <summary>
        /// Gets a value indicating whether the session is alive state.
        /// </summary>
        /// <value>
        /// true if the session is alive state; otherwise, false.
        /// </value>
        public abstract bool IsAlive {
            get;
        }

        /// <summary>
        /// When overridden in child class, gets called when the session is opened.
        /// </summary>
        /// <remarks>
        /// This method will be called by <seealso cref="Open"/>.
        /// </remarks>
        protected abstract void OnOpen();

        /// <summary>
        /// When overridden in child class, gets called when the session is to be closed.
        /// </summary>
        /// <remarks>
        /// This method will be called my <seealso cref="Close"/>.
        /// </remarks>
        protected abstract void OnClose();

        /// <summary>
        /// When overridden in child class, gets called when the session is to send formatted data.
        /// </summary>
        /// <param name="data"> The formatted data to send. </param>
        /// <returns>
        /// trueue if the operation succeeded; otherwise, false.
        /// </returns>
        /// <remarks>
        /// This method will be called my <seealso cref="Send"/>.
        /// </remarks>
        protected abstract bool OnSend(byte[] data);

        /// <summary>
        /// When overridden in child class, gets called when the session is to ping.
        /// </summary>
        /// <returns>
        /// trueue if the operation succeeded; otherwise, false.
        /// </returns>
        /// <remarks>
        /// This method will be called my <seealso cref="Ping"/>.
        /// </remarks>
        protected abstract bool OnPing();

        /// <summary>
        /// Initializes a new instance of the <see cref="NetworkSession" /> class with the specified endpoint.
        /// </summary>
        /// <param name="endPoint"> The end point. </param>
        protected NetworkSession(EndPoint endPoint) {
            if (endPoint == null) {
                throw new ArgumentNullException("endPoint");
            }

            this.endPoint = endPoint;
        }

        /// <summary>
        /// The network endpoint for this session.
        /// </summary>
        /// <value>
        /// The network endpoint for this session.
        /// </value>
        public EndPoint EndPoint {
            get {
                return this.endPoint;
            }
        }

        /// <summary>
        /// Gets the last client(send data) media active time point
        /// </summary>
        public DateTime LastActiveTime {
            get {
                return this.lastActiveTime;
            }
        }

        private void SetLastActiveTime(DateTime time) {
            this.lastActiveTime = time;
        }

        /// <summary>
        /// Occurs when the session is opening.
        /// </summary>
        public event Action Opened {
            add {
                Action d;
                // Lock-free subscribe. If another thread changed the delegate between the read and
                // the swap, CompareExchange returns that newer value and the loop combines again
                // from it, so no concurrent subscription is lost. The other accessors use the same
                // loop.
                Action finalDelegate = opened;
                do {
                    d = finalDelegate;
                    finalDelegate = System.Threading.Interlocked.CompareExchange(ref opened, (Action)Delegate.Combine(d, value), d);
                }
                while (finalDelegate != d);
            }
            remove {
                // Removing a handler that was never added leaves the delegate unchanged, and the
                // loop ends after one pass.
                Action d;
                Action finalDelegate = opened;
                do {
                    d = finalDelegate;
                    finalDelegate = System.Threading.Interlocked.CompareExchange(ref opened, (Action)Delegate.Remove(d, value), d);
                }
                while (finalDelegate != d);
            }
        }

        /// <summary>
        /// Occurs when the session is closing.
        /// </summary>
        public event Action Closed {
            add {
                Action d;
                Action finalDelegate = closed;
                do {
                    d = finalDelegate;
                    finalDelegate = System.Threading.Interlocked.CompareExchange(ref closed, (Action)Delegate.Combine(d, value), d);
                }
                while (finalDelegate != d);
            }
            remove {
                Action d;
                Action finalDelegate = closed;
                do {
                    d = finalDelegate;
                    finalDelegate = System.Threading.Interlocked.CompareExchange(ref closed, (Action)Delegate.Remove(d, value), d);
                }
                while (finalDelegate != d);
            }
        }

        /// <summary>
        /// Occurs when an exception is raised while processing network session data.
        /// </summary>
        public event Action<Exception> Error {
            add {
                Action<Exception> d;
                Action<Exception> finalDelegate = error;
                do {
                    d = finalDelegate;
                    finalDelegate = System.Threading.Interlocked.CompareExchange(ref error, (Action<Exception>)Delegate.Combine(d, value), d);
                }
                while (finalDelegate != d);
            }
            remove {
                Action<Exception> d;
                Action<Exception> finalDelegate = error;
                do {
                    d = finalDelegate;
                    finalDelegate = System.Threading.Interlocked.CompareExchange(ref error, (Action<Exception>)Delegate.Remove(d, value), d);
                }
                while (finalDelegate != d);
            }
        }

        /// <summary>
        /// Occurs when data is received from the endpoint.
        /// </summary>
        public event Action<byte[]> NewData {
            add {
                Action<byte[]> d;
                Action<byte[]> finalDelegate = newData;
                do {
                    d = finalDelegate;
                    finalDelegate = System.Threading.Interlocked.CompareExchange(ref newData, (Action<byte[]>)Delegate.Combine(d, value), d);
                }
                while (finalDelegate != d);
            }
            remove {
                Action<byte[]> d;
                Action<byte[]> finalDelegate = newData;
                do {
                    d = finalDelegate;
                    finalDelegate = System.Threading.Interlocked.CompareExchange(ref newData, (Action<byte[]>)Delegate.Remove(d, value), d);
                }
                while (finalDelegate != d);
            }
        }

        /// <summary>
        /// Opens the network session.
        /// </summary>
        public void Open() {
            // Stamped before OnOpen runs, so Opened handlers and the first received data already
            // see a current time.
            SetLastActiveTime(DateTime.Now);
            OnOpen();
        }

        /// <summary>
        /// Closes the network session.
        /// </summary>
        public void Close() {
            // MinValue marks the session as inactive. It is set before OnClose, so Closed handlers
            // already see it.
            SetLastActiveTime(DateTime.MinValue);
            OnClose();
        }

        /// <summary>
        /// Sends the specified data.
        /// </summary>
        /// <param name="data"> The data to send. </param>
        public void Send(byte[] data) {
            if (data == null) {
                throw new ArgumentNullException("data");
            }

            // Only a send the subclass reports as successful refreshes the activity time. A
            // refused or failed send leaves it unchanged.
            if (OnSend(data)) {
                SetLastActiveTime(DateTime.Now);
            }
        }

        /// <summary>
        /// Sends the specified data without any formatting.
        /// </summary>
        /// <param name="data"> The data to send. </param>
        public void SendRaw(byte[] data) {
            if (data == null) {
                throw new ArgumentNullException("data");
            }

            if (OnSendRaw(data)) {
                SetLastActiveTime(DateTime.Now);
            }
        }

        /// <summary>
        /// Ping to end point
        /// </summary>
        public void Ping() {
            // A ping counts as activity only when OnPing succeeds.
            if (OnPing()) {
                SetLastActiveTime(DateTime.Now);
            }
        }

        /// <summary>
        /// Sends the specified data without any formatting
        /// </summary>
        /// <param name="data"> The data to send. </param>
        /// <returns>
        /// trueue if the operation succeeded; otherwise, false.
        /// </returns>
        protected virtual bool OnSendRaw(byte[] data) {
            // Unless a subclass overrides this, raw data takes the same path as Send, including
            // any formatting that OnSend applies.
            return OnSend(data);
        }

        /// <summary>
        /// Raises the NewData event.
        /// </summary>
        /// <param name="data"> The data to raise with. </param>
        protected void RaiseNewData(byte[] data) {
            // Incoming data counts as activity before handlers run, so a handler reading
            // LastActiveTime sees the receive time.
            SetLastActiveTime(DateTime.Now);
            // The null-conditional call reads the field once, so a handler removed on another
            // thread between the check and the call cannot cause a NullReferenceException.
            newData?.Invoke(data);
        }

        /// <summary>
        /// Raises the Opened event.
        /// </summary>
        protected void RaiseOpened() {
            opened?.Invoke();
        }

        /// <summary>
        /// Raises the Closed event.
        /// </summary>
        protected void RaiseClosed() {
            closed?.Invoke();
        }

        /// <summary>
        /// Raises the Error event.
        /// </summary>
        /// <param name="error"> The error to raise with. </param>
        protected void RaiseError(Exception error) {
            this.error?.Invoke(error);
        }
    }
}
