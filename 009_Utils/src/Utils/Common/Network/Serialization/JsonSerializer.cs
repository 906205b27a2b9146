namespace Utils.Common.Network.Serialization
{
    using System;
    using System.Collections.Generic;
    using Utils.Common.Serialization;

    /// <summary>
    /// Describes a json serializer
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class JsonSerializer<T> : INetworkSerializer<T>
    {
        private readonly ISerializer _serializer = new NewtonsoftJsonSerializer();

        /// <summary>
        /// Initializes a new instance of the <see cref="JsonSerializer{T}"/> class.
        /// </summary>
        public JsonSerializer()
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
                throw new ArgumentNullException(R.JsonSerializer_data_0);
            }

            // Deserialize is an iterator, so the null check runs only when the sequence is first
            // enumerated, not when this method is called. The JSON payload always yields exactly
            // one item.
            yield return _serializer.Deserialize<T>(data, null);
        }
        /// <summary>
        /// Serialize an item into a byte array
        /// </summary>
        /// <param name="item">The item</param>
        /// <returns>Byte array</returns>
        public byte[] Serialize(T item)
        {
            // For a value-type T this check never fires, because a boxed value is never null.
            if (item == null)
            {
                throw new ArgumentNullException(R.JsonSerializer_item_0);
            }
            return _serializer.Serialize(item);
        }
    }
}
