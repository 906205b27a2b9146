using System;
using System.Collections.Generic;

namespace Utils.Common.Network.Sessions.Sockets
{
    /// <summary>
    /// Byte helpers of the data formatters: header checksum and copies of received data.
    /// </summary>
    internal static class SocketDataExtensions
    {
        /// <summary>
        /// CRC-8 (polynomial 0x07, initial value 0) of count bytes; zero bytes give 0, so the
        /// all-zero ping header is a valid empty frame.
        /// </summary>
        public static byte CalculateCrc(this byte[] buffer, int offset, int count)
        {
            int crc = 0;
            for (int i = offset; i < offset + count; i++)
            {
                crc ^= buffer[i];
                for (int bit = 0; bit < 8; bit++)
                    crc = (crc & 0x80) != 0 ? ((crc << 1) ^ 0x07) & 0xFF : (crc << 1) & 0xFF;
            }

            return (byte)crc;
        }

        /// <summary>
        /// Copies count bytes starting at offset.
        /// </summary>
        public static byte[] GetStorage(this byte[] buffer, int offset, int count)
        {
            byte[] result = new byte[count];
            Buffer.BlockCopy(buffer, offset, result, 0, count);
            return result;
        }

        /// <summary>
        /// Joins the stored parts into one array (of size bytes when given) and clears the list.
        /// </summary>
        public static byte[] GetStorage(this List<byte[]> parts, int size = -1)
        {
            if (size < 0)
            {
                size = 0;
                foreach (byte[] part in parts)
                    size += part.Length;
            }

            byte[] result = new byte[size];
            int position = 0;
            foreach (byte[] part in parts)
            {
                int count = Math.Min(part.Length, size - position);
                Buffer.BlockCopy(part, 0, result, position, count);
                position += count;
            }

            parts.Clear();
            return result;
        }
    }
}
