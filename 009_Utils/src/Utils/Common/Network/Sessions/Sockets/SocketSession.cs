/*
 * Runs a TCP session over a socket, receiving and sending asynchronously through
 * SocketAsyncEventArgs supplied by a session context. Received bytes go through an IDataFormatter
 * in a loop that raises NewData for each complete message, and the formatter's carried byte count
 * decides where the next receive starts. Outgoing data is enqueued into a shared queue. One sender
 * at a time swaps that queue for a fresh one from the context and transmits the old one; on
 * completion it returns the old queue to the context and sends whatever built up meanwhile.
 * Failures in the receive and send paths end in CloseAndNotify, which raises Error and Closed only
 * for the call that actually closed the socket.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Linq;
using Utils.Common.Collections;
using Utils.Common.Network.Sessions;


namespace Utils.Common.Network.Sessions.Sockets {
    /// <summary>
    /// Represents a network session for a socket endpoint.
    /// </summary>
    public sealed class SocketSession : NetworkSession {
        private readonly Socket socket;
        private readonly ISocketSessionContext context;
        private readonly IDataFormatter formatter;
        /// <summary>
        /// Bit 1 marks a send in progress, bit 2 a receive in progress and bit 4 a closed session;
        /// each bit is set with TrySet and cleared with Reset.
        /// </summary>
        private readonly StateFlags state = new StateFlags();
        private readonly byte[] pingData = new byte[0];
        /// <summary>
        /// SpinLock is a mutable struct, so this field must not be readonly or copied, since a copy
        /// would lock a separate instance.
        /// </summary>
        private SpinLock closeLock;
        /// <summary>
        /// The queue that new sends enqueue into; StartSend swaps it for a fresh one before
        /// transmitting, and ReleaseCurrentQueue sets it to null on close so later sends return
        /// false.
        /// </summary>
        private ISocketDataQueue queue;
        private long receivedBytes;
        private long sentBytes;
        /// <summary>
        /// Zero makes a busy queue fail at once, a positive value bounds RetrySend, and a negative
        /// value lets RetrySend spin until success, failure or close.
        /// </summary>
        private TimeSpan sendDataTimeOut;
        private SocketDataQueueOverflowBehaviors queueOverflowBehavior;

        /// <summary> Initializes a new instance of the <see cref="SocketSession" /> class. </summary>
        /// <param name="endpoint"> The endpoint. </param>
        /// <param name="formatter"> The formatter. </param>
        public SocketSession(EndPoint endpoint, IDataFormatter formatter)
            : this(endpoint, new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp), new SocketSessionContext(),
                  formatter) {
        }

        /// <summary> Initializes a new instance of the <see cref="SocketSession" /> class. </summary>
        /// <param name="socket"> The accepted socket. </param>
        /// <param name="context"> The context. </param>
        /// <param name="formatter"> The formatter. </param>
        public SocketSession(Socket socket, ISocketSessionContext context, IDataFormatter formatter)
            : this(socket?.RemoteEndPoint, socket, context, formatter) {
        }

        /// <summary>
        /// The base constructor runs first, so a null socket from the public overload fails there
        /// with an ArgumentNullException for endPoint rather than for socket.
        /// </summary>
        private SocketSession(EndPoint endPoint, Socket socket, ISocketSessionContext context, IDataFormatter formatter) : base(endPoint) {
            if (socket == null) {
                throw new ArgumentNullException("socket");
            }

            if (context == null) {
                throw new ArgumentNullException("context");
            }

            if (formatter == null) {
                throw new ArgumentNullException("formatter");
            }

            this.socket = socket;
            this.context = context;
            this.formatter = formatter;

            // Both handlers are needed only for asynchronous completions; synchronous ones are
            // handled inline in StartReceive and SendQueue.
            this.context.ReceiveEventArgs.Completed += this.OnReceiveCompleted;
            this.context.SendEventArgs.Completed += this.OnSendCompleted;

            // The first queue comes from the context and is unlocked here, just as StartSend
            // unlocks each queue it swaps in.
            this.queue = this.context.TryGetQueue();
            this.queue.Unlock();

            this.SendDataTimeOut = TimeSpan.FromMilliseconds(100);
        }

        private bool IsClosed() {
            return this.state.IsSet(4);
        }

        /// <summary>
        /// Gets a value indicating whether the session is alive state.
        /// </summary>
        /// <value>
        /// true if the session is alive state; otherwise, false.
        /// </value>
        public override bool IsAlive {
            // Socket.Connected reflects the state as of the most recent I/O operation, so it can
            // stay true after the peer has gone until a send or receive fails.
            get {
                return this.socket.Connected;
            }
        }

        /// <summary>
        /// The size of data received in octets.
        /// </summary>
        /// <value>
        /// The size of data received in octets.
        /// </value>
        public long ReceivedBytes {
            get {
                return this.receivedBytes;
            }
            private set {
                this.receivedBytes = value;
            }
        }

        /// <summary>
        /// The size of data sent in octets.
        /// </summary>
        /// <value>
        /// The size of data sent in octets.
        /// </value>
        public long SentBytes {
            get {
                return this.sentBytes;
            }
            private set {
                this.sentBytes = value;
            }
        }

        /// <summary>
        /// Get or set SendDataTimeOut
        /// </summary>
        public TimeSpan SendDataTimeOut {
            get {
                return this.sendDataTimeOut;
            }
            set {
                this.sendDataTimeOut = value;
            }
        }

        /// <summary>
        /// Gets or sets the queue overflow behavior.
        /// </summary>
        /// <value>
        /// The queue overflow behavior.
        /// </value>
        public SocketDataQueueOverflowBehaviors QueueOverflowBehavior {
            get {
                return this.queueOverflowBehavior;
            }
            set {
                this.queueOverflowBehavior = value;
            }
        }

        /// <summary>
        /// When overridden in child class, gets called when the session is opened.
        /// </summary>
        /// <remarks>
        /// This method will be called by Open.
        /// </remarks>
        protected override void OnOpen() {
            try {
                // Sessions built over an already connected socket skip this; the others connect
                // synchronously here.
                if (this.socket.Connected == false) {
                    this.socket.Connect(this.EndPoint);
                }

                this.RaiseOpened();
                this.StartReceive(0);
            }
            catch (Exception ex) {
                // A failed connect raises Error and then Closed, without closing the socket or
                // setting the closed flag.
                this.RaiseError(ex);
                this.RaiseClosed();
            }
        }

        /// <summary>
        /// When overridden in child class, gets called when the session is closed.
        /// </summary>
        /// <remarks>
        /// This method will be called by Close.
        /// </remarks>
        protected override void OnClose() {
            try {
                // Closed is raised here even when CloseSocket returns false because the session
                // was already closed, unlike in CloseAndNotify.
                this.CloseSocket();
                this.RaiseClosed();
            }
            catch (Exception e) {
                this.RaiseError(e);
            }
        }

        /// <summary>
        /// When overridden in child class, gets called when the session is to send formatted data.
        /// </summary>
        /// <param name="data"> The formatted data to send. </param>
        /// <returns>
        /// true if the operation succeeded; otherwise, false.
        /// </returns>
        /// <remarks>
        /// This method will be called by Send.
        /// </remarks>
        protected override bool OnSend(byte[] data) {
            if (this.IsClosed()) {
                return false;
            }

            // The formatter frames the payload, e.g. with a length header or a trailing separator,
            // before it is queued.
            byte[] formatted = this.formatter.Format(data);
            var segment = new ArraySegment<byte>(formatted);
            return this.TrySend(segment);
        }

        /// <summary>
        /// Sends the specified data without formatting.
        /// </summary>
        /// <param name="data"> The data to send. </param>
        /// <returns>
        /// true if the operation succeeded; otherwise, false.
        /// </returns>
        protected override bool OnSendRaw(byte[] data) {
            if (this.IsClosed()) {
                return false;
            }

            return this.TrySend(new ArraySegment<byte>(data));
        }

        /// <summary>
        /// When overridden in child class, gets called when the session is to ping.
        /// </summary>
        /// <returns>
        /// true if the operation succeeded; otherwise, false.
        /// </returns>
        /// <remarks>
        /// This method will be called my Ping.
        /// </remarks>
        protected override bool OnPing() {
            // An empty message framed by the session's formatter; the peer drops empty messages.
            return this.OnSend(pingData);
        }

        private void StartReceive(int offset) {
            try {
                int count = this.context.ReceiveBuffer.Count;
                int bufferOffset = this.context.ReceiveBuffer.Offset;
                SocketAsyncEventArgs args = this.context.ReceiveEventArgs;

                // offset is how many bytes the formatter carried over at the buffer start, so it
                // must leave room for new data; e.g. buffer Offset 1000, Count 4096 and offset 3
                // set the args buffer to 1003 with 4093 bytes.
                if (offset < 0 || offset >= count) {
                    throw new ArgumentException(string.Format("Incorrect internal offset ({0}) used in .Receive (count={1}).", offset, count), "offset");
                }

                int newOffset = bufferOffset + offset;

                if (args.Offset != newOffset) {
                    args.SetBuffer(newOffset, count - offset);
                }

                // Flag 2 keeps at most one receive outstanding; if it is already set, the call
                // does nothing.
                if (this.state.TrySet(2) == false) {
                    return;
                }

                // False means the receive completed synchronously and Completed will not be
                // raised, so the handler is called directly.
                if (false == this.socket.ReceiveAsync(args)) {
                    this.OnReceiveCompleted(this, args);
                }
            }
            catch (ObjectDisposedException) {
                // A disposed socket closes the session quietly: no Error or Closed event is raised
                // on this path.
                this.OnReceiveDisposed();
            }
            catch (Exception ex) {
                this.OnReceiveError(null, ex);
            }
        }

        private void OnReceiveCompleted(object sender, SocketAsyncEventArgs args) {
            try {
                if (args.SocketError != SocketError.Success) {
                    this.OnReceiveError(args.SocketError, null);
                    return;
                }

                // Zero bytes with success means the peer closed the connection, so the session
                // closes without an error.
                if (args.BytesTransferred == 0) {
                    this.CloseAndNotify(null);
                    return;
                }

                // The receive flag is cleared before parsing so that the StartReceive at the end
                // can set it again.
                this.EndReceive();
                this.ReceivedBytes = this.ReceivedBytes + args.BytesTransferred;
                int offsetDelta = this.ProcessReceivedData(args);
                this.StartReceive(offsetDelta);
            }
            catch (Exception ex) {
                this.OnReceiveError(null, ex);
            }
        }

        private void OnReceiveError(SocketError? error, Exception exception) {
            this.EndReceive();
            this.CloseWithError(error, exception);
        }

        private void OnReceiveDisposed() {
            this.EndReceive();
            this.CloseSocket();
        }

        private void EndReceive() {
            this.state.Reset(2);
        }

        private int ProcessReceivedData(SocketAsyncEventArgs args) {
            int currentOffset, size;
            int offset = this.context.ReceiveBuffer.Offset;
            // New bytes begin after the ones the formatter carried over from the previous receive.
            currentOffset = offset + this.formatter.OffsetDelta;
            size = args.BytesTransferred;

            byte[] message;
            byte[] buffer = args.Buffer;
            while (true) {
                message = this.formatter.Parse(buffer, offset, currentOffset, size);
                // Null results from incomplete messages, and empty messages, are not raised as
                // NewData.
                if (message.IsNullOrEmpty() == false)
                    this.RaiseNewData(message);

                if (this.formatter.RemainingSize <= 0) {
                    break;
                }

                // RemainingSize counts the bytes left after the message just parsed; e.g. size 10
                // with 4 remaining advances currentOffset by 6 and parses the last 4.
                currentOffset += size - this.formatter.RemainingSize;
                size = this.formatter.RemainingSize;
            }

            // The carried byte count becomes the offset of the next receive.
            return this.formatter.OffsetDelta;
        }

        private bool TrySend(ArraySegment<byte> data) {
            ISocketDataQueue current = this.queue;
            if (current == null) {
                return false;
            }

            // The sequence id read before enqueuing lets StartSend notice that the queue changed
            // in between.
            ushort sequenceId = current.SequenceId;
            bool? result = this.TryEnqueue(current, sequenceId, data);
            if (result == true) {
                this.StartSend(current, sequenceId, true);
                return true;
            }

            // null is a retryable result (queue changed, read-only, wrong sequence id, or a
            // RetrySendData overflow); it is retried only when a nonzero timeout is set.
            if (result == false || this.SendDataTimeOut == TimeSpan.Zero) {
                return false;
            }

            return this.RetrySend(data);
        }

        private bool RetrySend(ArraySegment<byte> data) {
            // The deadline is fixed once; each pass rereads the queue because StartSend may have
            // swapped it since the last try.
            DateTime finalDate = DateTime.Now.Add(this.SendDataTimeOut);

            SpinWait wait = default(SpinWait);
            while (!IsClosed()) {
                wait.SpinOnce();
                ISocketDataQueue current = this.queue;
                if (current == null) {
                    return false;
                }

                ushort sequenceId = current.SequenceId;
                bool? result = this.TryEnqueue(current, sequenceId, data);
                if (result == true) {
                    this.StartSend(current, sequenceId, true);
                    return true;
                }

                if (result == false) {
                    return false;
                }

                // Only a positive timeout is checked, so with a negative timeout the loop ends
                // only on success, a false result, a null queue or close.
                if (!(this.SendDataTimeOut <= TimeSpan.Zero) && !(DateTime.Now < finalDate)) {
                    this.RaiseErrorMessage("Send Data TimeOut !!");
                    return false;
                }
            }

            return false;
        }

        private void StartSend(ISocketDataQueue current, ushort sequenceId, bool acquireLock) {
            ISocketDataQueue next;

            if (acquireLock) {
                // Flag 1 lets one sender run at a time; when it is already set, the data stays
                // queued for OnSendCompleted, which sends the active queue whenever it is not
                // empty.
                if (this.state.TrySet(1) == false) {
                    return;
                }

                ISocketDataQueue active = this.queue;
                // If the queue was swapped, or its sequence id changed after the enqueue, the flag
                // is released and this call sends nothing.
                if (active != current || sequenceId != active.SequenceId) {
                    this.EndSend();
                    return;
                }
            }

            next = this.context.TryGetQueue();
            if (next == null || current == null) {
                this.SendFailed(null, new Exception("There are no any queues."));
                return;
            }

            // Swapping in the fresh queue first lets new sends go to it while current is
            // transmitted; a failed swap means the field changed, e.g. to null by
            // ReleaseCurrentQueue on close.
            if (Interlocked.CompareExchange(ref this.queue, next, current) != current) {
                this.ReleaseQueue(next);
                if (this.IsClosed() == true) {
                    this.OnSendClosed();
                }
                else {
                    this.SendFailed(null, new Exception("Unable to get the lock."));
                }

                return;
            }

            // next is unlocked for new data before current is locked for transmission.
            next.Unlock();
            current.Lock();

            if (current.Count > 0) {
                this.SendQueue(current);
            }
            else {
                this.OnSendError(current, null, new Exception("The queue must not be empty at this point."));
            }
        }

        private void SendQueue(ISocketDataQueue current) {
            try {
                SocketAsyncEventArgs args = this.context.SendEventArgs;
                args.UserToken = current;

                // A single segment uses SetBuffer, while several go out in one call through
                // BufferList; UserToken carries the queue to OnSendCompleted.
                if (current.Count == 1) {
                    ArraySegment<byte> segment = current[0];
                    args.SetBuffer(segment.Array, segment.Offset, segment.Count);
                }
                else {
                    args.BufferList = current;
                }

                // As with receive, a synchronous completion raises no Completed event, so the
                // handler is called here.
                if (false == this.socket.SendAsync(args)) {
                    this.OnSendCompleted(this, args);
                }
            }
            catch (Exception ex) {
                this.OnSendError(current, null, ex);
            }
        }

        private void OnSendCompleted(object sender, SocketAsyncEventArgs args) {
            try {
                ISocketDataQueue sent = (ISocketDataQueue)args.UserToken;

                if (args.SocketError != SocketError.Success) {
                    this.OnSendError(sent, args.SocketError, null);
                    return;
                }

                this.ResetSendEventArgs();
                this.SentBytes = this.SentBytes + args.BytesTransferred;

                // A partial send resends the rest of the queue and leaves the send flag set until
                // it finishes.
                if (this.IsSendComplete(args, sent) == false) {
                    return;
                }

                this.ReleaseQueue(sent);

                ISocketDataQueue current = this.queue;
                // An empty active queue ends the send, but the count is checked again after the
                // flag is cleared: a Send that enqueued in between found the flag set and returned
                // without sending.
                if (current.Count == 0) {
                    this.EndSend();

                    if (current.Count > 0) {
                        this.StartSend(current, current.SequenceId, true);
                    }
                }
                else {
                    // Data queued meanwhile is sent at once while the send flag is still held.
                    this.StartSend(current, current.SequenceId, false);
                }
            }
            catch (Exception ex) {
                this.SendFailed(null, ex);
            }
        }

        private void OnSendError(ISocketDataQueue sent, SocketError? error, Exception exception) {
            this.ReleaseQueue(sent);
            this.SendFailed(error, exception);
        }

        private void SendFailed(SocketError? error, Exception exception) {
            this.EndSend();
            this.ResetSendEventArgs();
            this.CloseWithError(error, exception);
        }

        private void OnSendClosed() {
            this.EndSend();
            this.CloseSocket();
        }

        private bool IsSendComplete(SocketAsyncEventArgs args, ISocketDataQueue sent) {
            // The send is complete when the bytes transferred equal the total of all segments;
            // e.g. segments of 100 and 50 bytes with 120 transferred call TrimStart(120) and
            // resend the queue.
            if (sent.Sum(s => s.Count) == args.BytesTransferred) {
                return true;
            }

            sent.TrimStart(args.BytesTransferred);
            this.SendQueue(sent);
            return false;
        }

        private void ReleaseCurrentQueue() {
            // A compare-exchange loop sets the field to null so later sends find no queue; it
            // retries if another thread swapped the queue meanwhile.
            while (true) {
                ISocketDataQueue current = this.queue;

                if (current != null) {
                    if (Interlocked.CompareExchange(ref this.queue, null, current) != current) {
                        continue;
                    }

                    this.ReleaseQueue(current);
                }

                break;
            }
        }

        private void ReleaseQueue(ISocketDataQueue released) {
            // Queues are cleared before going back to the context, so a reused queue does not
            // carry old segments.
            released.Clear();
            this.context.ReleaseQueue(released);
        }

        /// <summary>
        /// Buffer and BufferList are both cleared after each send, because SocketAsyncEventArgs
        /// rejects setting one while the other is set and the next send may use either.
        /// </summary>
        private void ResetSendEventArgs() {
            SocketAsyncEventArgs args = this.context.SendEventArgs;
            args.UserToken = null;

            if (args.Buffer != null) {
                args.SetBuffer(null, 0, 0);
            }

            if (args.BufferList != null) {
                args.BufferList = null;
            }
        }

        private void EndSend() {
            this.state.Reset(1);
        }

        private bool? TryEnqueue(ISocketDataQueue current, ushort sequenceId, ArraySegment<byte> data) {
            // The result has three values: true means enqueued (or dropped under DropMessage),
            // false means give up, and null means try again.
            switch (current.Enqueue(data, sequenceId)) {
                case EnqueueDataResultCodes.Ok:
                    return true;

                case EnqueueDataResultCodes.Full:
                    return HandleQueueOverflow();

                case EnqueueDataResultCodes.Changed:
                case EnqueueDataResultCodes.ReadOnly:
                case EnqueueDataResultCodes.WrongSequenceId:
                    return null;

                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        private bool? HandleQueueOverflow() {
            switch (this.QueueOverflowBehavior) {
                case SocketDataQueueOverflowBehaviors.RaiseError:
                    this.RaiseErrorMessage("The socket queue is full.");
                    return false;

                case SocketDataQueueOverflowBehaviors.CloseConnection:
                    this.SendFailed(null, new Exception("The socket queue is full."));
                    return false;

                case SocketDataQueueOverflowBehaviors.DropMessage:
                    // DropMessage reports success, so Send returns true and updates LastActiveTime
                    // even though the data was not queued.
                    return true;

                // null sends TrySend into RetrySend until the queue accepts the data or
                // SendDataTimeOut passes.
                case SocketDataQueueOverflowBehaviors.RetrySendData:
                    return null;

                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        private bool CloseSocket() {
            // Flag 4 makes closing happen once: only the first caller releases the queue, shuts
            // down and closes the socket, disposes the context and returns true.
            if (this.state.TrySet(4) == false) {
                return false;
            }

            this.ReleaseCurrentQueue();

            try {
                // Shutdown throws on a socket that is already disconnected or disposed; those
                // errors are ignored so that Close and the context disposal still run.
                this.socket.Shutdown(SocketShutdown.Both);
            }
            catch (SocketException) {
            }
            catch (ObjectDisposedException) {
            }

            this.socket.Close();
            this.context.Dispose();

            return true;
        }

        private void CloseWithError(SocketError? error, Exception exception) {
            // A socket error code takes precedence over the exception and is wrapped in a new
            // Exception; with neither, e is null and no Error event is raised.
            Exception e = error.HasValue ? new Exception(string.Format("An exception has been occurred with error({0}).", error)) : exception;
            this.CloseAndNotify(e);
        }

        private void CloseAndNotify(Exception exception) {
            bool lockTaken = false;
            bool closed = false;
            try {
                // The spin lock serializes concurrent closes from the receive and send paths;
                // Error and Closed are raised after the lock is released, and only by the call
                // whose CloseSocket returned true.
                this.closeLock.Enter(ref lockTaken);
                closed = this.CloseSocket();
            }
            finally {
                if (lockTaken) {
                    this.closeLock.Exit(false);
                }
            }

            if (closed == false) {
                return;
            }

            if (exception != null) {
                this.RaiseError(exception);
            }

            this.RaiseClosed();
        }

        private void RaiseErrorMessage(string message) {
            this.RaiseError(new Exception(message));
        }

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        /// <returns> A string that represents the current object. </returns>
        public override string ToString() {
            return this.EndPoint.GetAddressWithPort();
        }
    }
}
