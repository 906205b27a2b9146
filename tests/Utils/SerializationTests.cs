/*
 * Round-trips objects through the Serialize and Deserialize string extensions, a configured
 * NewtonsoftJsonSerializer, and the DataContract serializer from Utils.Common.Serialization.
 * Connection holds a SecureString, an EndPoint, a TimeZoneInfo, a Version and an enum array.
 * Asserts on the JSON text show how these are written: the endpoint as host:port, the version as
 * dotted text, and the days as numbers.
 */
using System;
using System.Net;
using DataContract = System.Runtime.Serialization.DataContractAttribute;
using DataMember = System.Runtime.Serialization.DataMemberAttribute;
using System.Security;
using Utils.Common;
using Utils.Common.Serialization;
using Xunit;

namespace Tests.Utils
{
	/// <summary>
	/// Newtonsoft and DataContract serializers, the string extensions and the converters.
	/// </summary>
	public class SerializationTests
	{
		public class Connection
		{
			public SecureString Password { get; set; }
			public EndPoint Address { get; set; }
			public TimeZoneInfo Zone { get; set; }
			public Version Version { get; set; }
			public DayOfWeek[] Days { get; set; }
		}

		[DataContract]
		public class Quote
		{
			[DataMember] public string Code { get; set; }
			[DataMember] public decimal Price { get; set; }
		}

		[Fact]
		public void ConvertersRoundTripThroughTheJsonExtensions()
		{
			var item = new Connection
			{
				Password = "s3cret".ToSecureString(),
				Address = new IPEndPoint(IPAddress.Loopback, 5000),
				Zone = TimeZoneInfo.Utc,
				Version = new Version(1, 2, 3),
				Days = new[] { DayOfWeek.Monday, DayOfWeek.Friday },
			};

			// With throwErrors set, a failure throws instead of yielding a default value.
			var json = item.Serialize(throwErrors: true);

			Assert.Contains("\"127.0.0.1:5000\"", json);
			Assert.Contains("\"1.2.3\"", json);
			// Monday and Friday are written as their enum values, 1 and 5.
			Assert.Contains("[1,5]", json);
			// The password is written protected, not as plain text.
			Assert.DoesNotContain("s3cret", json);

			var back = json.Deserialize<Connection>(throwErrors: true);
			Assert.Equal("s3cret", back.Password.ToSimpleString());
			Assert.Equal(item.Address, back.Address);
			// The zone is compared by Id, because the one read back need not be the same instance.
			Assert.Equal(TimeZoneInfo.Utc.Id, back.Zone.Id);
			Assert.Equal(item.Version, back.Version);
			Assert.Equal(item.Days, back.Days);
		}

		[Fact]
		public void PlainPasswordAndDataContractSerializer()
		{
			// The password is written as plain text and no type names are added; the exact output
			// below also shows that null properties are left out.
			var plain = new NewtonsoftJsonSerializer { SerializePasswordAsSimpleString = true, IncludeTypeName = false };
			// The serializer works in bytes, which GetString and ToBytes convert.
			var json = plain.Serialize(new Connection { Password = "abc".ToSecureString() }).GetString();
			Assert.Equal("{\"Password\":\"abc\"}", json);
			Assert.Equal("abc", plain.Deserialize<Connection>(json.ToBytes()).Password.ToSimpleString());

			// Inside the Tests.Utils namespace a bare Utils would resolve to Tests.Utils, so
			// global:: is needed.
			var dc = new global::Utils.Common.Serialization.DataContractSerializer();
			var quote = dc.Deserialize<Quote>(dc.Serialize(new Quote { Code = "SBER", Price = 250.5m }));
			Assert.Equal("SBER", quote.Code);
			Assert.Equal(250.5m, quote.Price);
		}

		[Fact]
		public void BrokenJsonGivesDefaultUnlessErrorsAreThrown()
		{
			// Without throwErrors, broken input yields null.
			Assert.Null("{broken".Deserialize<Connection>());
			Assert.ThrowsAny<Exception>(() => "{broken".Deserialize<Connection>(throwErrors: true));
		}
	}
}
