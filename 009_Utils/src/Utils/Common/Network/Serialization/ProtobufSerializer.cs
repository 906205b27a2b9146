namespace Utils.Common.Network.Serialization
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using ProtoBuf;

    /// <summary>
    /// Describes a protobuf serializer
    /// </summary>
    /// <typeparam name="T">Serialize/Deserialize type</typeparam>
    public class ProtobufSerializer<T> : INetworkSerializer<T>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ProtobufSerializer{T}"/> class.
        /// </summary>
        public ProtobufSerializer()
        {
        }

        /// <summary>
        /// Deserialize a byte array into items
        /// </summary>
        /// <param name="data">The byte array</param>
        /// <returns>The items</returns>
        public IEnumerable<T> Deserialize(byte[] data)
        {
            if (data == null)
            {
                // The exception reuses the JSON serializer's parameter-name resource, so the
                // message names the same argument as JsonSerializer.
                throw new ArgumentNullException(R.JsonSerializer_data_0);
            }

            using (MemoryStream stream = new MemoryStream(data))
            {
                // Because this is an iterator, the null check and the stream read run only on the
                // first enumeration. The stream is disposed once enumeration ends, and exactly one
                // item is produced per byte array.
                yield return Serializer.Deserialize<T>(stream);
            }
        }

        /// <summary>
        /// Serialize an item into a byte array
        /// </summary>
        /// <param name="item">The item</param>
        /// <returns>Byte array</returns>
        public byte[] Serialize(T item)
        {
            if (item == null)
            {
                throw new ArgumentNullException(R.JsonSerializer_item_0);
            }

            using (MemoryStream stream = new MemoryStream())
            {
                Serializer.Serialize(stream, item);

                // ToArray copies only the written bytes, so the result is exact-length and stays
                // valid after the stream is disposed.
                return stream.ToArray();
            }
        }
    }
}
