using System;
using System.Collections.Generic;


namespace Utils.Common.Network.Sessions.Sockets {
    /// <summary>
    /// Represents a dynamic header data formatter to format data according its size.
    /// </summary>
    public abstract class BaseHeaderDataFormatter : IDataFormatter {
        /// <summary>
        /// Parse keeps state between calls. Bytes of an incomplete header stay at the start of the
        /// receive buffer, and an incomplete body is copied into parts, so one instance must serve
        /// a single stream.
        /// </summary>
        private int messageSize;
        /// <summary>
        /// Bytes already held: header bytes while IsHeaderParsed is false, and body bytes stored in
        /// parts once it is true.
        /// </summary>
        private int bufferedSize;
        private readonly int headerSize;
        private bool isHeaderParsed;
        private int remainingSize;
        private int offsetDelta;
        private readonly List<byte[]> parts = new List<byte[]>();

        /// <summary>
        /// Initializes a new instance of the <see cref="BaseHeaderDataFormatter" /> class with
        /// the specified headerSize.
        /// </summary>
        /// <param name="headerSize"> The header fixed size. </param>
        protected BaseHeaderDataFormatter(int headerSize) {
            this.headerSize = headerSize;
        }

        /// <summary>
        /// Gets the header fixed size.
        /// </summary>
        /// <value>
        /// The size of the header.
        /// </value>
        public int HeaderSize {
            get {
                return this.headerSize;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the header is parsed.
        /// </summary>
        /// <value>
        /// true if the header is parsed; otherwise, false.
        /// </value>
        public bool IsHeaderParsed {
            get {
                return this.isHeaderParsed;
            }
            protected set {
                this.isHeaderParsed = value;
            }
        }

        /// <summary>
        /// Gets the remaining size of the current data.
        /// </summary>
        /// <value>
        /// The size of the remaining.
        /// </value>
        public int RemainingSize {
            get {
                return this.remainingSize;
            }
            protected set {
                this.remainingSize = value;
            }
        }

        /// <summary>
        /// Gets the offset of the last parsed data in the current data buffer.
        /// </summary>
        /// <value>
        /// The offset.
        /// </value>
        public int OffsetDelta {
            get {
                return this.offsetDelta;
            }
            protected set {
                this.offsetDelta = value;
            }
        }

        /// <summary>
        /// Parses the specified data buffer.
        /// </summary>
        /// <param name="buffer"> The data buffer. </param>
        /// <param name="offset"> The position offset. </param>
        /// <param name="currentOffset"> The current offset. </param>
        /// <param name="size"> The size. </param>
        /// <returns>
        /// A parsed array of byte if the header and message data are received; otherwise, null.
        /// </returns>
        public byte[] Parse(byte[] buffer, int offset, int currentOffset, int size) {
            // currentOffset is where the newly received bytes start. Header bytes carried from an
            // earlier call sit before it, starting at offset.
            if (this.IsHeaderParsed == false) {
                if (this.TryParseHeader(buffer, offset, ref currentOffset, ref size) == false) {
                    return null;
                }
            }

            return this.ParseMessage(buffer, currentOffset, size);
        }

        /// <summary>
        /// Formats the specififed data by adding its size to the start of the data.
        /// </summary>
        /// <param name="data"> The data. </param>
        /// <returns>
        /// An array of byte that holds formatted data and its start offset will be set to the formatted data length.
        /// </returns>
        public byte[] Format(byte[] data) {
            if (data == null) {
                throw new ArgumentNullException("data");
            }

            // Header length can depend on the payload length. Example with
            // DynamicHeaderDataFormatter: 300 bytes of data get a 3-byte header, so the result is
            // 303 bytes and the payload starts at index 3.
            byte[] result = new byte[this.OnGetHeaderSize(data.Length) + data.Length];
            int offset = this.OnWriteHeader(result, 0, data.Length);
            Buffer.BlockCopy(data, 0, result, offset, data.Length);
            return result;
        }

        /// <summary>
        /// When overridden in child class, parses the header data.
        /// </summary>
        /// <param name="buffer"> The data buffer. </param>
        /// <param name="offset"> The offset position. </param>
        /// <param name="size"> The data size. </param>
        /// <param name="headerSize"> The header size. </param>
        /// <param name="messageSize"> The message size. </param>
        /// <returns>
        /// true if the header and message data are received; otherwise, false.
        /// </returns>
        protected abstract bool OnParseHeader(byte[] buffer, int offset, int size, out int headerSize, out int messageSize);

        /// <summary>
        /// When overridden in child class, writes the specified size of the header
        /// at the specified current offset position in the data buffer.
        /// </summary>
        /// <param name="buffer"> The data buffer. </param>
        /// <param name="currentOffset"> The current offset position. </param>
        /// <param name="size"> The specified header size. </param>
        /// <returns>
        /// The size of the data that is written.
        /// </returns>
        protected abstract int OnWriteHeader(byte[] buffer, int currentOffset, int size);

        /// <summary>
        /// When overridden in child class, calcualtes the header size.
        /// </summary>
        /// <param name="size"> The data size. </param>
        /// <returns>
        /// The size of the header.
        /// </returns>
        protected abstract int OnGetHeaderSize(int size);

        private bool TryParseHeader(byte[] buffer, int offset, ref int currentOffset, ref int size) {
            // Carried header bytes were moved to offset and new data was received right after
            // them, so this points back to the start of the header.
            int headerOffset = currentOffset - this.bufferedSize;
            int availableSize = this.bufferedSize + size;

            int parsedHeaderSize;
            int endOffset;
            int parsedMessageSize;
            bool parsed = this.OnParseHeader(buffer, headerOffset, availableSize, out parsedHeaderSize, out parsedMessageSize);

            if (parsed) {
                // Skip only the header bytes that arrived in this call. Example: 1 byte buffered
                // and a 3-byte header parsed, so currentOffset moves by 2 and size shrinks by 2.
                currentOffset = currentOffset + (parsedHeaderSize - this.bufferedSize);
                size = size - (parsedHeaderSize - this.bufferedSize);
                this.bufferedSize = 0;
                this.messageSize = parsedMessageSize;

                this.IsHeaderParsed = true;
                this.RemainingSize = size;
                this.OffsetDelta = 0;

                return parsed;
            }

            // Too few bytes for a header. All of them are carried over, and OffsetDelta tells the
            // caller to receive the next data after them.
            this.bufferedSize += size;
            this.messageSize = 0;

            this.IsHeaderParsed = false;
            this.RemainingSize = 0;
            this.OffsetDelta = this.bufferedSize;

            endOffset = currentOffset + size;
            // Moves the carried header bytes to the front of the buffer. This is skipped when they
            // already start at offset, where the copy would land on itself.
            if (offset + this.bufferedSize < endOffset) {
                Buffer.BlockCopy(buffer, currentOffset - this.bufferedSize + size, buffer, offset, this.bufferedSize);
            }

            return parsed;
        }

        private byte[] ParseMessage(byte[] buffer, int offset, int size) {
            if (this.parts.Count != 0) {
                return this.ParseNextPart(buffer, offset, size);
            }

            return this.ParseFirstPart(buffer, offset, size);
        }

        private byte[] ParseFirstPart(byte[] buffer, int offset, int size) {
            // Body incomplete. What arrived is copied into parts so the receive buffer can be
            // reused from its start, and bufferedSize now counts body bytes.
            if (size < this.messageSize) {
                this.RemainingSize = 0;
                this.bufferedSize = size;
                this.parts.Add(buffer.GetStorage(offset, size));
                return null;
            }

            // The whole body is here. It is returned directly, and the bytes after it are reported
            // so the caller parses the next header from them.
            this.RemainingSize = size - this.messageSize;
            this.IsHeaderParsed = false;
            this.bufferedSize = 0;
            return buffer.GetStorage(offset, this.messageSize);
        }

        private byte[] ParseNextPart(byte[] buffer, int offset, int size) {
            // Bytes still needed for the current body. Example: messageSize 1000 with 600 buffered
            // takes 400 from this data, and any rest is reported in RemainingSize.
            int missingSize = this.messageSize - this.bufferedSize;
            if (size < missingSize) {
                this.RemainingSize = 0;
                this.bufferedSize += size;
                this.parts.Add(buffer.GetStorage(offset, size));
                return null;
            }

            this.RemainingSize = size - missingSize;
            this.IsHeaderParsed = false;
            this.bufferedSize = 0;
            this.parts.Add(buffer.GetStorage(offset, missingSize));
            return this.parts.GetStorage(this.messageSize);
        }
    }
}
