using System.Collections.Generic;

namespace Utils.Common.Network.Serialization
{
    /// <summary>
    /// Интерфейс сериалайзера потока
    /// </summary>
    public interface INetworkSerializer<TItem>
    {
        /// <summary>
        /// Десериализует входящий поток
        /// </summary>
        IEnumerable<TItem> Deserialize(byte[] data);

        /// <summary>
        /// Сериализует исходящую пачку
        /// </summary>
        byte[] Serialize(TItem directBuffer);
    }
}
