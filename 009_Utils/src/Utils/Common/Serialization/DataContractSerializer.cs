#region Using Directives

using System;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Threading;

using Utils.Common.Settings.Exceptions;

#endregion

namespace Utils.Common.Serialization
{
	/// <summary>
	/// Serializer, based on <see cref="DataContractJsonSerializer"/>.
	/// </summary>
	public class DataContractSerializer : ISerializer
	{
		#region Fields
		private readonly CultureInfo _cultureInfo;
		#endregion

		#region Constructors
		/// <summary>
		/// Default constructor.
		/// </summary>
		public DataContractSerializer()
			: this(CultureInfo.InvariantCulture)
		{
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="cultureInfo">The cultural settings, used to store data.</param>
		public DataContractSerializer(CultureInfo cultureInfo)
		{
			_cultureInfo = cultureInfo;
		}
		#endregion

		#region DataContractSerializer.CultureInfo
		/// <summary>
		/// Culture, used in serialization.
		/// </summary>
		public CultureInfo CultureInfo => _cultureInfo;

		#endregion

		#region DataContractSerializer.Deserialize
		/// <summary>
		/// Read a <see cref="byte"/> array and convert it to the given data structure <typeparamref name="T"/>.
		/// </summary>
		/// <typeparam name="T">The needed data structure type.</typeparam>
		/// <param name="data">A <see cref="byte"/> array. containing data of the structure.</param>
		/// <param name="errorHandler">Errors handler during serialize or deserialize.</param>
		/// <returns>The filled with data structure.</returns>
		public T Deserialize<T>(byte[] data, DeserializeErrorEventHandler errorHandler = null)
		{
			if (data == null)
				throw new ArgumentNullException(nameof(data));

			// The errorHandler argument is not passed on; null is sent instead.
			return (T)Deserialize(data, typeof(T), null);
		}

		/// <summary>
		/// Read a <see cref="byte"/> array and convert it to the given data structure type using <see cref="DataContractJsonSerializer"/> class.
		/// </summary>
		/// <param name="data">A <see cref="byte"/> array. containing data of the structure.</param>
		/// <param name="type">The type of the result data structure.</param>
		/// <param name="errorHandler">Errors handler during serialization or deserialization.</param>
		/// <returns>The filled with data structure.</returns>
		public object Deserialize(byte[] data, Type type, DeserializeErrorEventHandler errorHandler = null)
		{
			if (data == null)
				throw new ArgumentNullException(nameof(data));

			if (type == null)
				throw new ArgumentNullException(nameof(type));

			var currCult = Thread.CurrentThread.CurrentCulture;
			try
			{
				// The thread culture is swapped for the whole read and put back in finally, so
				// that culture-dependent parsing follows the configured culture and the caller's
				// culture is left unchanged.
				Thread.CurrentThread.CurrentCulture = this.CultureInfo;

				// The bytes are decoded, prepared, and encoded again as UTF-8 before being given
				// to the JSON reader.
				var decodedStr = data.GetString().PrepareJsonString();
				using (var ms = new MemoryStream(Encoding.UTF8.GetBytes(decodedStr)))
					return new DataContractJsonSerializer(type).ReadObject(ms);
			}
			catch (Exception ex)
			{
				// Every failure, including a wrong type or malformed JSON, surfaces as
				// SettingsDeserializationException with the original as its inner exception.
				throw new SettingsDeserializationException(ex);
			}
			finally
			{
				Thread.CurrentThread.CurrentCulture = currCult;
			}
		}
		#endregion

		#region DataContractSerializer.Serialize
		/// <summary>
		/// Write a data structure <typeparamref name="T"/> to a <see cref="byte"/> array.
		/// </summary>
		/// <typeparam name="T">The type of the data structure.</typeparam>
		/// <param name="value">The data structure to be converted.</param>
		/// <returns>A <see cref="byte"/> array, containing the object data.</returns>
		public byte[] Serialize<T>(T value)
		{
			if (value == null)
				throw new ArgumentNullException(nameof(value));

			// typeof(T) is the static type, so a derived instance passed through a base-typed T is
			// written as the base contract unless known types are declared.
			return this.Serialize(value, typeof(T));
		}

		/// <summary>
		/// Write a typed object data structure to a <see cref="byte"/> array using <see cref="DataContractJsonSerializer"/> class.
		/// </summary>
		/// <param name="value">The data structure to be converted.</param>
		/// <param name="type">The type of the input data structure.</param>
		/// <returns>A byte array, containing the object data.</returns>
		public byte[] Serialize(object value, Type type)
		{
			if (value == null)
				throw new ArgumentNullException(nameof(value));

			if (type == null)
				throw new ArgumentNullException(nameof(type));

			var currCult = Thread.CurrentThread.CurrentCulture;
			try
			{
				Thread.CurrentThread.CurrentCulture = this.CultureInfo;
				using (var ms = new MemoryStream())
				{
					new DataContractJsonSerializer(type).WriteObject(ms, value);
					// The output is UTF-8 JSON, as DataContractJsonSerializer writes it.
					return ms.ToArray();
				}
			}
			catch (Exception ex)
			{
				throw new SettingsSerializationException(ex);
			}
			finally
			{
				Thread.CurrentThread.CurrentCulture = currCult;
			}
		}
		#endregion
	}
}
