/*
 * Adds string-based helpers over a process-wide ISerializer, which is a NewtonsoftJsonSerializer
 * until it is replaced. The object/string helpers turn JSON text into bytes and back. On failure
 * they either rethrow or log and return an empty string or default(T). PrepareJsonString rewrites
 * a malformed JSON fragment before parsing. Two extensions on any ISerializer convert through
 * UTF-8 strings.
 */
using System;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

using Utils.Common.Logging;

namespace Utils.Common.Serialization
{
	public static class SerializerExtensions
	{
		static SerializerExtensions()
		{
			Serializer = new NewtonsoftJsonSerializer();
		}

		/// <summary>
		/// Shared by every caller in the process; assigning it changes how all later helper calls
		/// serialize.
		/// </summary>
		public static ISerializer Serializer { get; set; }

		public static string Serialize<T>(this T obj, bool throwErrors = false)
		{
			// The cast to object selects the non-generic overload, while typeof(T) keeps the
			// declared type, not the runtime type.
			return ((object)obj).Serialize(typeof(T), throwErrors);
		}

		public static string Serialize(this object obj, Type type, bool throwErrors = false)
		{
			if (type == null)
			{
				throw new ArgumentNullException("type");
			}

			if (obj == null)
			{
				throw new ArgumentNullException("obj");
			}

			try
			{
				// The argument checks sit outside this try, so null arguments throw even when
				// throwErrors is false.
				return Serializer.Serialize(obj, type).GetString();
			}
			catch (Exception ex)
			{
				if (throwErrors)
				{
					throw;
				}

				// Failures are logged at error level, and the empty string tells the caller that
				// nothing was produced.
				LoggerHelper.LogError(Serializer, "Serializer error: {0}", ex.Message);
				return string.Empty;
			}
		}

		public static T Deserialize<T>(this string json, bool throwErrors = false)
		{
			return Deserialize<T>(json, typeof(T), throwErrors);
		}

		public static T Deserialize<T>(this string json, Type type, bool throwErrors = false)
		{
			if (json == null)
			{
				throw new ArgumentNullException("json");
			}

			if (type == null)
			{
				throw new ArgumentNullException("type");
			}

			try
			{
				// The cast to T is inside the try, so a result of the wrong type is also logged
				// and gives default(T) unless throwErrors is set.
				return (T)Serializer.Deserialize(json.ToBytes(), type, null);
			}
			catch (Exception ex)
			{
				if (throwErrors)
				{
					throw;
				}

				// Deserialization failures are logged only at debug level with the full exception,
				// unlike serialization failures.
				LoggerHelper.LogDebug(Serializer, "Deserializer error: {0}", ex);
				return default(T);
			}
		}

		public static string PrepareJsonString(this string input)
		{
			var brokenAssemblyEntranceRx = new Regex(@"""value\$([-+]?[^:]*):System\.", RegexOptions.Compiled);

			// Each match is replaced in the running text. For example "value$-5:System. becomes
			// "value":-5:System. with group 1 carrying "-5". Text without a match is returned
			// unchanged.
			return brokenAssemblyEntranceRx.Matches(input).Cast<Match>().Aggregate(input, (current, m) => current.Replace(m.Value, "\"value\":" + m.Groups[1].Value + ":System."));
		}

		public static string SerializeAsString<TValue>(this ISerializer serializer, TValue value)
		{
			if (serializer == null)
			{
				throw new ArgumentNullException("serializer");
			}

			byte[] data = serializer.Serialize(value);
			return Encoding.UTF8.GetString(data);
		}

		public static TValue Deserialize<TValue>(this ISerializer serializer, string data)
		{
			if (serializer == null)
			{
				throw new ArgumentNullException("serializer");
			}

			// Blank input skips the serializer and gives default(TValue) instead of a parse error.
			if (data.IsNullOrWhiteSpace())
			{
				return default(TValue);
			}

			byte[] bytes = Encoding.UTF8.GetBytes(data);
			return serializer.Deserialize<TValue>(bytes, null);
		}
	}
}
