namespace Utils.Common
{
	using System.IO;
	using ProtoBuf;

	/// <summary>
	/// Расширения для протобуфера.
	/// </summary>
	public static class ProtobufExtensions
	{
		/// <summary>
		/// Десериализовать тип.
		/// </summary>
		/// <typeparam name="T">Тип результата.</typeparam>
		/// <param name="value">Значение для десериализации.</param>
		/// <returns>Объект, полученный из протобуфера.</returns>
		public static T DeserializeProto<T>(this byte[] value)
		{
			// A null array throws here; an empty array yields whatever protobuf-net produces for
			// an empty message.
			using (var stream = new MemoryStream(value))
			{
				return Serializer.Deserialize<T>(stream);
			}
		}

		/// <summary>
		/// Сериализовать тип.
		/// </summary>
		/// <typeparam name="T">Тип результата.</typeparam>
		/// <param name="item">Значение для сериализации.</param>
		/// <returns>Сериализованный объект.</returns>
		public static byte[] SerializeProto<T>(this T item)
		{
			using (var stream = new MemoryStream())
			{
				Serializer.Serialize(stream, item);

				// ToArray copies only the written bytes, not the stream's spare capacity.
				return stream.ToArray();
			}
		}
	}
}
