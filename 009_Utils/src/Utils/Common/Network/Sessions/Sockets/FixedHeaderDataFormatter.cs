using System;


namespace Utils.Common.Network.Sessions.Sockets {
    /// <summary>
    /// Provides a data formatter to format data according to the specified size of the header.
    /// </summary>
    public class FixedHeaderDataFormatter : BaseHeaderDataFormatter {
        private const int DefaultHeaderSize = 4;

        /// <summary> Initializes a new instance of the <see cref="FixedHeaderDataFormatter" /> class. </summary>
        public FixedHeaderDataFormatter()
            : base(FixedHeaderDataFormatter.DefaultHeaderSize) {
        }

        /// <summary>
        /// Parses the header data.
        /// </summary>
        /// <param name="buffer"> The data buffer. </param>
        /// <param name="offset"> The offset. </param>
        /// <param name="size"> The size. </param>
        /// <param name="headerSize"> The header size. </param>
        /// <param name="messageSize"> The message size. </param>
        /// <returns>
        /// true if the header and message data are received; otherwise, false.
        /// </returns>
        /// <exception cref="System.InvalidOperationException">Invalid checksum.</exception>
        protected override bool OnParseHeader(byte[] buffer, int offset, int size, out int headerSize, out int messageSize) {
            // The header is always 4 bytes: a checksum byte from CalculateCrc, then the length as
            // 3 big-endian bytes (0 to 16,777,215). With fewer bytes nothing is consumed, and the
            // base class waits for more.
            if (size < this.HeaderSize) {
                headerSize = 0;
                messageSize = 0;
                return false;
            }

            int newMessageSize = (buffer[offset + 3]) | (buffer[offset + 2] << 8) | (buffer[offset + 1] << 16);
            byte computedCrc = buffer.CalculateCrc(offset + 1, 3);

            if (buffer[offset] != computedCrc) {
                throw new InvalidOperationException("Invalid checksum.");
            }

            headerSize = this.HeaderSize;
            messageSize = newMessageSize;
            return true;
        }

        /// <summary>
        /// Writes the specified size to the specified offset in the buffer.
        /// </summary>
        /// <param name="buffer"> The data buffer. </param>
        /// <param name="offset"> The offset. </param>
        /// <param name="size"> The data size. </param>
        /// <returns>
        /// The size of data after writing.
        /// </returns>
        protected override int OnWriteHeader(byte[] buffer, int offset, int size) {
            // Example: size 300 gives length bytes 0x00, 0x01, 0x2C. The checksum is written last
            // because it covers those three bytes.
            buffer[offset + 3] = (byte)(size);
            buffer[offset + 2] = (byte)(size >> 8);
            buffer[offset + 1] = (byte)(size >> 16);
            buffer[offset] = buffer.CalculateCrc(offset + 1, 3);
            return this.HeaderSize;
        }

        /// <summary>
        /// Gets the size of the header for the specified size.
        /// </summary>
        /// <param name="size"> The size of the data. </param>
        /// <returns>
        /// The size of the header.
        /// </returns>
        protected override int OnGetHeaderSize(int size) {
            // The header size never depends on the payload length.
            return this.HeaderSize;
        }
    }
}
