/*
 * Converts objects to and from UTF-8 JSON bytes through Json.NET, with settings rebuilt from this
 * instance's flags on every call. Serialize and Deserialize set the thread's CurrentCulture to the
 * configured culture for the call and restore it in a finally block. Any failure inside the
 * conversion is rethrown as a SettingsSerializationException or a
 * SettingsDeserializationException. The nested converters cover SecureString, EndPoint, enum
 * arrays, TimeZoneInfo and Version. A nested resolver writes types marked with
 * ExpandableObjectConverter as JSON objects.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Security;
using System.Security.Permissions;

using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

using Utils.Common.Network;
using Utils.Common.Settings.Exceptions;

namespace Utils.Common.Serialization
{
	public class NewtonsoftJsonSerializer : ISerializer
	{
		#region Fields

		/// <summary>
		/// Fixed at construction; it becomes the thread culture only while a Serialize or
		/// Deserialize call runs, so culture-sensitive conversions inside Json.NET use it.
		/// </summary>
		private readonly CultureInfo _cultureInfo;
		private bool _includeTypeNames;
		private bool _includeNullValues;
		private bool _indentedOutput;
		private bool _serializePasswordAsSimpleString;
		private string _dateFormatString;

		#endregion

		#region Constructor(s)

		/// <summary>
		/// Invariant culture keeps number and date text the same whatever the machine's regional
		/// settings are.
		/// </summary>
		public NewtonsoftJsonSerializer()
			: this(CultureInfo.InvariantCulture)
		{
		}

		public NewtonsoftJsonSerializer(CultureInfo cultureInfo)
		{
			_cultureInfo = cultureInfo;
			// Type names are on by default, so Json.NET writes a "$type" member for objects. The
			// other flags start false: null members are omitted, output is compact, SecureString
			// values use the protected form, and dates keep Json.NET's default format.
			IncludeTypeName = true;
		}

		#endregion

		#region Properties

		public CultureInfo CultureInfo
		{
			get { return _cultureInfo; }
		}

		/// <summary>
		/// Enables serialization including type names. 
		/// </summary>
		public bool IncludeTypeName
		{
			get { return _includeTypeNames; }
			set { _includeTypeNames = value; }
		}

		/// <summary>
		/// Gets/sets the serializer will serialize null value properties. 
		/// </summary>
		public bool IncludeNullValues
		{
			get { return _includeNullValues; }
			set { _includeNullValues = value; }
		}

		/// <summary>
		/// Gets/sets the serializer will use indented json output (for debug there is no need). 
		/// </summary>
		public bool IndentedOutput
		{
			get { return _indentedOutput; }
			set { _indentedOutput = value; }
		}

		/// <summary>
		/// Gets/sets the serializer will threat serializer password as plain text (for debug there is no need). 
		/// </summary>
		public bool SerializePasswordAsSimpleString
		{
			get { return _serializePasswordAsSimpleString; }
			set { _serializePasswordAsSimpleString = value; }
		}

		/// <summary>
		/// Gets/sets the serializer will format DateTime type. 
		/// </summary> 
		public string DateFormatString
		{
			get { return _dateFormatString; }
			set { _dateFormatString = value; }
		}

		#endregion

		#region Methods: Deserialize<T>

		/// <summary>
		/// The null check sits outside any try, so a null array surfaces as ArgumentNullException
		/// and not as a SettingsDeserializationException.
		/// </summary>
		public T Deserialize<T>(
			byte[] data,
			DeserializeErrorEventHandler errorHandler = null)
		{
			if (data == null)
			{
				throw new ArgumentNullException("data");
			}

			return (T)Deserialize(data, typeof(T), errorHandler);
		}

		public object Deserialize(
			byte[] data,
			Type type,
			DeserializeErrorEventHandler errorHandler = null)
		{
			if (data == null)
			{
				throw new ArgumentNullException("data");
			}

			// Saved before the try so that the finally block can always put the caller's culture
			// back.
			var previousCulture = System.Threading.Thread.CurrentThread.CurrentCulture;

			try
			{
				System.Threading.Thread.CurrentThread.CurrentCulture = CultureInfo;

				// The bytes are decoded to text and passed through PrepareJsonString, which
				// rewrites "value$…:System." fragments into "value":…:System. before Json.NET
				// parses them.
				string text = data.GetString().PrepareJsonString();
				
				// Settings are built per call, so a flag changed between calls applies to the next
				// call without creating a new serializer.
				var settings = GetJsonSerializerSettings(errorHandler);

				return JsonConvert.DeserializeObject(text, type, settings);
			}
			catch (Exception ex)
			{
				// The wrapped exception takes the inner message. This includes an error rethrown
				// by Json.NET after the error handler leaves it unhandled.
				throw new SettingsDeserializationException(ex);
			}
			finally
			{
				// Runs on success and on failure; without it, a thrown exception would leave the
				// calling thread on this serializer's culture.
				System.Threading.Thread.CurrentThread.CurrentCulture = previousCulture;
			}
		}

		#endregion

		#region Method: Serialize<T>

		public byte[] Serialize<T>(T value)
		{
			// ReferenceEquals compiles for an unconstrained T; for a value type it is never true,
			// so only null references are rejected.
			if (ReferenceEquals(value, null))
			{
				throw new ArgumentNullException("value");
			}

			// Passes the declared type T instead of value.GetType(), so Json.NET serializes
			// against T.
			return Serialize(value, typeof(T));
		}

		public byte[] Serialize(object value, Type type)
		{
			if (value == null)
			{
				throw new ArgumentNullException("value");
			}

			if (type == null)
			{
				throw new ArgumentNullException("type");
			}

			var previousCulture = System.Threading.Thread.CurrentThread.CurrentCulture;

			try
			{
				System.Threading.Thread.CurrentThread.CurrentCulture = CultureInfo;

				var settings = GetJsonSerializerSettings(null);

				// Indentation is chosen per call from IndentedOutput; it changes only whitespace,
				// not content.
				var indented = IndentedOutput ? Formatting.Indented : Formatting.None;
				
				return JsonConvert.SerializeObject(value, type, indented, settings).ToBytes();
			}
			catch (Exception ex)
			{
				throw new SettingsSerializationException(ex);
			}
			finally
			{
				System.Threading.Thread.CurrentThread.CurrentCulture = previousCulture;
			}
		}

		#endregion

		#region Converters

		/// <summary>
		/// Builds the shared Json.NET configuration from the current flags. Null values are dropped
		/// unless IncludeNullValues is set. With type names on, TypeNameHandling.Objects writes and
		/// reads "$type" for objects. The custom resolver and the six converters apply to both
		/// directions. Serialize passes a null handler, so only Deserialize can install the error
		/// callback.
		/// </summary>
		private JsonSerializerSettings GetJsonSerializerSettings(DeserializeErrorEventHandler eventHandler)
		{
			var settings = new JsonSerializerSettings
			{
				NullValueHandling = IncludeNullValues ? NullValueHandling.Include : NullValueHandling.Ignore,
				TypeNameHandling = IncludeTypeName ? TypeNameHandling.Objects : TypeNameHandling.None,
				ContractResolver = new PropertiesOnlyContractResolverEx()
			};

			if (eventHandler != null)
			{
				// Bridges Json.NET's error callback to the caller's handler by wrapping the
				// current error in DeserializeErrorEventArgs.
				settings.Error = (sender, args) =>
				{
					var errorArgs = new DeserializeErrorEventArgs(args.ErrorContext.Error);
					eventHandler(errorArgs);
					// The handler's Handled value is copied back. Left false, Json.NET rethrows
					// and Deserialize wraps the error. Set true, Json.NET skips the faulty member
					// and goes on.
					args.ErrorContext.Handled = errorArgs.Handled;
				};
			}

			// A null or empty format leaves Json.NET's own date handling in place.
			if (!_dateFormatString.IsNullOrEmpty())
			{
				settings.DateFormatString = _dateFormatString;
			}

			// Single enum values are written as camel-cased names: a member InProgress becomes
			// "inProgress".
			settings.Converters.Add(new StringEnumConverter { NamingStrategy = new CamelCaseNamingStrategy() });
			// The password flag is read when settings are built, so each call uses the flag value
			// current at that moment.
			settings.Converters.Add(new SecureStringConverter(_serializePasswordAsSimpleString));
			settings.Converters.Add(new IPEndPointConverter());
			settings.Converters.Add(new EnumArrayConverter());
			settings.Converters.Add(new TimeZoneInfoConverter());
			settings.Converters.Add(new VersionConverter());

			return settings;
		}

		/// <summary>
		/// Writes a SecureString as a JSON string: plain text when constructed with simple true,
		/// otherwise in the form produced by ToProtectedString. ReadJson turns any non-empty string
		/// back into a SecureString with ToSecureString.
		/// </summary>
		private class SecureStringConverter : JsonConverter
		{
			private readonly bool _simple;

			public SecureStringConverter(bool simple)
			{
				_simple = simple;
			}

			public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
			{
				var secure = (SecureString)value;
				if (secure != null)
				{
					writer.WriteValue(_simple ? secure.ToSimpleString() : secure.ToProtectedString());
				}
				else
				{
					writer.WriteNull();
				}
			}

			public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
			{
				try
				{
					// A token that is not a string makes this cast throw; the catch below turns
					// that into null.
					var proteted = (string)reader.Value;
					if (proteted.IsNullOrEmpty())
					{
						return null;
					}

					return proteted.ToSecureString();
				}
				catch
				{
					// Every read failure yields null, so a bad stored value becomes a null
					// property instead of failing the whole document.
					return null;
				}
			}

			public override bool CanConvert(Type objectType)
			{
				return objectType == typeof(SecureString);
			}
		}

		/// <summary>
		/// Handles EndPoint and every subclass. It writes the text from GetAddressWithPort and
		/// reads that text back with ToEndPoint. An empty string or a failed read gives null.
		/// </summary>
		private class IPEndPointConverter : JsonConverter
		{
			public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
			{
				var endPoint = (EndPoint)value;
				if (endPoint != null)
				{
					writer.WriteValue(endPoint.GetAddressWithPort());
				}
				else
				{
					writer.WriteNull();
				}
			}

			public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
			{
				try
				{
					var value = (string)reader.Value;
					if (value.IsNullOrEmpty())
					{
						return null;
					}

					return value.ToEndPoint();
				}
				catch
				{
					return null;
				}
			}

			public override bool CanConvert(Type objectType)
			{
				// IsSubclassOf excludes the type itself, hence the separate equality test.
				return (objectType == typeof(EndPoint) || objectType.IsSubclassOf(typeof(EndPoint)));
			}
		}

		/// <summary>
		/// Json.NET gives a type that has a TypeConverter able to convert to string a string
		/// contract. Types marked with ExpandableObjectConverter get an object contract here
		/// instead, so their properties are written as JSON members. All other types use the
		/// default contract.
		/// </summary>
		private class PropertiesOnlyContractResolverEx : DefaultContractResolver
		{
			protected override JsonContract CreateContract(Type objectType)
			{
				if (TypeDescriptor.GetAttributes(objectType).Contains(new TypeConverterAttribute(typeof(ExpandableObjectConverter))))
				{
					return CreateObjectContract(objectType);
				}
				else
				{
					return base.CreateContract(objectType);
				}
			}
		}

		/// <summary>
		/// Handles arrays whose element type is an enum. It writes a JSON array and reads integers
		/// or enum names back into a typed array. A null array is written as JSON null and read
		/// back as null.
		/// </summary>
		private class EnumArrayConverter : JsonConverter
		{
			public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
			{
				var data = (Array)value;
				if (data == null)
				{
					writer.WriteNull();
				}
				else
				{
					writer.WriteStartArray();

					foreach (var item in data)
					{
						// Format "D" gives the decimal form of the value, for example "3" or "-1".
						// When it starts with a digit or '-', the enum value itself is passed to
						// the writer.
						var str = ((Enum)item).ToString("D");

						if (char.IsNumber(str[0]) || str[0] == '-')
						{
							writer.WriteValue(item);
						}
						else
						{
							writer.WriteValue(str);
						}
					}

					writer.WriteEndArray();
				}
			}

			public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
			{
				if (reader.TokenType == JsonToken.Null)
				{
					return null;
				}

				// For an enum array such as Color[], this yields Color. It is null only when
				// objectType is not an array.
				var enumType = objectType.GetElementType();

				if (enumType == null)
				{
					throw new InvalidOperationException("Type " + objectType.FullName + " should be Array.");
				}
				else
				{
					var jarray = JArray.Load(reader);
					// Creates an array of the target type with one slot per JSON element. A JSON
					// [1, "Red"] gives a Color[] of length 2.
					var values = (Array)Activator.CreateInstance(objectType, jarray.Count);

					int i = 0;
					foreach (var item in jarray.Children())
					{
						switch (item.Type)
						{
							case JTokenType.Integer:
								var integer = item.Value<int>();
								try
								{
									values.SetValue(Enum.ToObject(enumType, integer), i);
								}
								catch
								{
									throw new InvalidOperationException(string.Format("Enum of type {0} doesn't support integer value {1}", objectType.FullName, integer));
								}
								break;
							case JTokenType.String:
								var str = item.Value<string>();
								try
								{
									// Enum.Parse is case-sensitive, so "red" fails against a
									// member named Red. A comma list such as "Red, Blue" combines
									// values.
									values.SetValue(Enum.Parse(enumType, str), i);
								}
								catch
								{
									throw new InvalidOperationException("Enum " + str + " is not actual value of " + objectType.FullName + " type.");
								}
								break;
							// Floats, booleans, nulls or nested objects inside the array are
							// rejected with this exception.
							default:
								throw new InvalidOperationException(string.Format("Enum could be Integer or String, but not a {0} for type {1}.", item.Type, objectType.FullName));
						}

						// The slot index advances only after a successful assignment, so the slots
						// are filled in JSON order.
						++i;
					}

					return values;
				}
			}

			public override bool CanConvert(Type objectType)
			{
				if (objectType.IsArray)
				{
					var elementType = objectType.GetElementType();
					// Arrays of non-enum elements, such as int[], are left to Json.NET's default
					// handling.
					return elementType == null ? false : elementType.IsEnum;
				}
				else
				{
					return false;
				}
			}
		}

		/// <summary>
		/// Stores a time zone by its Id and looks it up again with FindSystemTimeZoneById. An Id
		/// unknown on the reading machine, an empty value or any other failure gives null.
		/// </summary>
		private class TimeZoneInfoConverter : JsonConverter
		{
			public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
			{
				var timeZoneInfo = (TimeZoneInfo)value;
				if (timeZoneInfo != null)
				{
					writer.WriteValue(timeZoneInfo.Id);
				}
				else
				{
					writer.WriteNull();
				}
			}

			public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
			{
				try
				{
					var value = (string)reader.Value;
					if (value.IsNullOrEmpty())
					{
						return null;
					}

					return TimeZoneInfo.FindSystemTimeZoneById(value);
				}
				catch
				{
					return null;
				}
			}

			public override bool CanConvert(Type objectType)
			{
				return objectType == typeof(TimeZoneInfo);
			}
		}

		/// <summary>
		/// This nested class takes precedence over Newtonsoft.Json.Converters.VersionConverter,
		/// which has the same name, inside this serializer. It round-trips text such as "1.2.3" and
		/// gives null for malformed text.
		/// </summary>
		private class VersionConverter : JsonConverter
		{
			public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
			{
				var version = (Version)value;
				if (version != null)
				{
					writer.WriteValue(version.ToString());
				}
				else
				{
					writer.WriteNull();
				}
			}

			public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
			{
				try
				{
					var value = (string)reader.Value;
					if (value.IsNullOrEmpty())
					{
						return null;
					}

					// "1.2" gives Version 1.2 with build and revision undefined. ToString writes
					// only the defined parts, so the text comes back unchanged.
					return new Version(value);
				}
				catch
				{
					return null;
				}
			}

			public override bool CanConvert(Type objectType)
			{
				return objectType == typeof(Version);
			}
		}

		#endregion
	}
}
