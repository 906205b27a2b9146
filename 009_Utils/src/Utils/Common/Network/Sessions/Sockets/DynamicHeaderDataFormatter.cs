using System;


namespace Utils.Common.Network.Sessions.Sockets {
    /// <summary>
    /// Provide a data formatter to format the data according to the size of the message.
    /// </summary>
    public class DynamicHeaderDataFormatter : BaseHeaderDataFormatter {
        /// <summary>
        /// Header layout: a checksum byte from CalculateCrc over the length bytes, then the length
        /// as one to three big-endian 7-bit groups. Every group except the last has bit 128 set, so
        /// the first length byte below 128 ends the header. Lengths range from 0 to 2,097,151.
        /// </summary>
        private const int MaxHeaderSize = 4;
        private const byte ContinuationFlag = 128;
        private const int OneByteLimit = 128;
        private const int TwoByteLimit = 16384;

        /// <summary> Initializes a new instance of the <see cref="DynamicHeaderDataFormatter" /> class. </summary>
        public DynamicHeaderDataFormatter()
            : base(DynamicHeaderDataFormatter.MaxHeaderSize) {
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
        protected override bool OnParseHeader(byte[] buffer, int offset, int size, out int headerSize, out int messageSize) {
            // A header is at least two bytes. Returning false with zero sizes lets the base class
            // carry the bytes and wait for more.
            if (size < 2) {
                return NotEnoughData(out headerSize, out messageSize);
            }

            // No continuation bit on the first length byte means a 2-byte header, length 0 to 127.
            if (buffer[offset + 1] < ContinuationFlag) {
                return ParseShortHeader(buffer, offset, out headerSize, out messageSize);
            }

            if (size < 3) {
                return NotEnoughData(out headerSize, out messageSize);
            }

            if (buffer[offset + 2] < ContinuationFlag) {
                return ParseMediumHeader(buffer, offset, out headerSize, out messageSize);
            }

            if (size < 4) {
                return NotEnoughData(out headerSize, out messageSize);
            }

            return ParseLongHeader(buffer, offset, out headerSize, out messageSize);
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
            if (size < OneByteLimit) {
                return WriteShortHeader(buffer, offset, size);
            }

            if (size < TwoByteLimit) {
                return WriteMediumHeader(buffer, offset, size);
            }

            return WriteLongHeader(buffer, offset, size);
        }

        /// <summary>
        /// Gets the size of the header for the specified size.
        /// </summary>
        /// <param name="size"> The size of the data. </param>
        /// <returns>
        /// The size of the header.
        /// </returns>
        protected override int OnGetHeaderSize(int size) {
            if (size < OneByteLimit) {
                return 2;
            }

            if (size >= TwoByteLimit) {
                return 4;
            }

            return 3;
        }

        private static int WriteShortHeader(byte[] buffer, int offset, int size) {
            buffer[offset + 1] = (byte)size;
            buffer[offset] = buffer.CalculateCrc(offset + 1, 1);

            return 2;
        }

        private static int WriteMediumHeader(byte[] buffer, int offset, int size) {
            // Example: 300 is written as 0x82 then 0x2C, that is 2 * 128 + 44. The parser XORs off
            // bit 128 and multiplies back.
            buffer[offset + 2] = (byte)(size % OneByteLimit);
            buffer[offset + 1] = (byte)((byte)(size / OneByteLimit) | ContinuationFlag);
            buffer[offset] = buffer.CalculateCrc(offset + 1, 2);

            return 3;
        }

        private static int WriteLongHeader(byte[] buffer, int offset, int size) {
            // Three 7-bit groups hold at most 2,097,151.
            if (size >= TwoByteLimit * OneByteLimit) {
                throw new ArgumentOutOfRangeException("size", "Message size exceeds the maximum supported by the header.");
            }

            buffer[offset + 3] = (byte)(size % OneByteLimit);
            buffer[offset + 2] = (byte)((byte)(size / OneByteLimit) | ContinuationFlag);
            // The byte cast at the middle group keeps the low 8 bits of size / 128, and forcing
            // bit 128 on leaves only its lower 7 bits. That is exactly what ParseLongHeader reads
            // back.
            buffer[offset + 1] = (byte)((byte)(size / TwoByteLimit) | ContinuationFlag);
            buffer[offset] = buffer.CalculateCrc(offset + 1, 3);

            return 4;
        }

        private static bool NotEnoughData(out int headerSize, out int messageSize) {
            headerSize = 0;
            messageSize = 0;
            return false;
        }

        private static bool ParseShortHeader(byte[] buffer, int offset, out int headerSize, out int messageSize) {
            headerSize = 2;
            messageSize = buffer[offset + 1];
            byte crc = buffer.CalculateCrc(offset + 1, 1);
            // A mismatch throws. In SocketSession that exception closes the session with an error.
            if (buffer[offset] != crc) {
                throw new InvalidOperationException("Invalid checksum.");
            }

            return true;
        }

        private static bool ParseMediumHeader(byte[] buffer, int offset, out int headerSize, out int messageSize) {
            headerSize = 3;
            messageSize = buffer[offset + 2] + ((buffer[offset + 1] ^ ContinuationFlag) * OneByteLimit);
            if (buffer[offset] != buffer.CalculateCrc(offset + 1, 2)) {
                throw new InvalidOperationException("Invalid checksum.");
            }

            return true;
        }

        private static bool ParseLongHeader(byte[] buffer, int offset, out int headerSize, out int messageSize) {
            headerSize = 4;
            messageSize = buffer[offset + 3] + ((buffer[offset + 2] ^ ContinuationFlag) * OneByteLimit)
                          + ((buffer[offset + 1] ^ ContinuationFlag) * OneByteLimit * OneByteLimit);
            if (buffer[offset] != buffer.CalculateCrc(offset + 1, 3)) {
                throw new InvalidOperationException("Invalid checksum.");
            }

            return true;
        }
    }
}
