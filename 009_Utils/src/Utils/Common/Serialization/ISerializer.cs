/*
 * Converts values to and from byte arrays, either by generic type or by a runtime Type;
 * deserialization takes an error callback that defaults to null.
 */
using System;

namespace Utils.Common.Serialization
{
    /// <summary>
    /// Интерфейс сериалайзера
    /// </summary>
    public interface ISerializer
    {
        T Deserialize<T>(byte[] data, DeserializeErrorEventHandler errorHandler = null);
        object Deserialize(byte[] data, Type type, DeserializeErrorEventHandler errorHandler = null);

        byte[] Serialize<T>(T value);
        byte[] Serialize(object value, Type type);
    }
}
