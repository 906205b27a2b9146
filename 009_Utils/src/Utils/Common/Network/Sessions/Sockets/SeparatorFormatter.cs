/*
 * Splits a received byte stream into messages that end with a fixed separator, and appends that
 * separator to outgoing data when formatting. Parse looks for the first separator in the new
 * bytes. Bytes with no separator are kept in a list of parts. A separator cut off at the end of
 * the buffer is moved to the buffer start, so the next receive lands right after it. RemainingSize
 * tells the caller how many bytes follow a completed message, and OffsetDelta how many carried
 * bytes come before the next receive. The caller therefore loops while RemainingSize is positive
 * and starts its next read past OffsetDelta.
 */
using System;
using System.Collections.Generic;


namespace Utils.Common.Network.Sessions.Sockets {
    public sealed class SeparatorFormatter : IDataFormatter {
        private readonly byte[] separator;
        private readonly List<byte[]> parts = new List<byte[]>();
        private bool hasPartialSeparator;
        private int remainingSize;
        private int offsetDelta;

        public SeparatorFormatter(byte[] separator) {
            if (separator == null) {
                throw new ArgumentNullException("separator");
            }
            else if (separator.Length < 1) {
                throw new InvalidOperationException("Separator length must be more than zero.");
            }

            this.separator = separator;
        }

        public int RemainingSize {
            get {
                return this.remainingSize;
            }
            private set {
                this.remainingSize = value;
            }
        }

        public int OffsetDelta {
            get {
                return this.offsetDelta;
            }
            private set {
                this.offsetDelta = value;
            }
        }

        public byte[] Parse(byte[] buffer, int offset, int currentOffset, int size) {
            if (buffer == null) {
                throw new ArgumentNullException("buffer");
            }

            // After a partial separator, its bytes sit at offset, just before the new data at
            // currentOffset, so the search starts there and size grows by that gap; e.g. one
            // carried byte and 10 new bytes give start = offset and size = 11.
            int start = this.hasPartialSeparator ? offset : currentOffset;
            size += currentOffset - start; // the carried partial separator is searched too
            int index;
            bool isPartial;
            index = this.FindSeparator(buffer, start, size, out isPartial);
            if (index < 0) {
                return this.StorePart(buffer, start, size);
            }

            int length = index - start;
            if (isPartial) {
                return this.StorePartialSeparator(buffer, offset, start, size, length, index);
            }

            return this.CompleteMessage(buffer, start, size, length);
        }

        public byte[] Format(byte[] data) {
            if (data == null) {
                throw new ArgumentNullException("data");
            }

            int c = this.separator.Length;
            byte[] d = new byte[data.Length + c];
            Buffer.BlockCopy(data, 0, d, 0, data.Length);
            for (int e = 0; e < c; e++) {
                d[data.Length + e] = this.separator[e];
            }

            return d;
        }

        /// <summary>
        /// Returns the first position where the separator begins, and this includes a prefix that
        /// runs into the end of the data (isPartial true); returns -1 when no position matches.
        /// </summary>
        private int FindSeparator(byte[] buffer, int start, int size, out bool isPartial) {
            byte first = this.separator[0];
            for (int index = start; index < start + size; index++) {
                bool partial;
                if (buffer[index] == first && this.MatchesSeparator(buffer, index, start + size, out partial)) {
                    isPartial = partial;
                    return index;
                }
            }

            isPartial = false;
            return -1;
        }

        private bool MatchesSeparator(byte[] buffer, int start, int end, out bool isPartial) {
            int position;
            int matched = 0;

            for (position = start; matched < this.separator.Length && position < end; matched++, position++) {
                if (buffer[position] != this.separator[matched]) {
                    isPartial = false;
                    return false;
                }
            }

            // Reaching end with every compared byte matching, but with fewer than separator.Length
            // compared, marks a separator split across receives; e.g. separator 13,10 with a final
            // 13 gives matched 1 and isPartial true.
            isPartial = matched != this.separator.Length;
            return true;
        }

        private byte[] StorePart(byte[] buffer, int start, int size) {
            this.hasPartialSeparator = false;
            this.RemainingSize = 0;
            this.OffsetDelta = 0;
            this.parts.Add(buffer.GetStorage(start, size));
            return null;
        }

        private byte[] StorePartialSeparator(byte[] buffer, int offset, int start, int size, int length, int index) {
            this.hasPartialSeparator = true;
            this.RemainingSize = 0;
            // OffsetDelta is the count of separator bytes from index to the end; they are copied
            // to offset so the next receive writes after them.
            this.OffsetDelta = size - length;
            this.parts.Add(buffer.GetStorage(start, length));
            Buffer.BlockCopy(buffer, index, buffer, offset, this.OffsetDelta);
            return null;
        }

        private byte[] CompleteMessage(byte[] buffer, int start, int size, int length) {
            this.hasPartialSeparator = false;
            // These are the bytes after the separator, which the caller parses next; e.g. size 10,
            // length 3 and a 2-byte separator leave 5.
            this.RemainingSize = size - (length + this.separator.Length);
            this.OffsetDelta = 0;

            byte[] message = buffer.GetStorage(start, length);
            if (this.parts.Count == 0) {
                return message;
            }

            this.parts.Add(message);
            return this.parts.GetStorage();
        }
    }
}
