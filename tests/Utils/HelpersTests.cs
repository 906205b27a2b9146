/*
 * Checks small helpers from Utils.Common: a synchronized dictionary, id generation, a static
 * service registry, and decimal and reflection extensions. It also checks byte encryption and
 * signing, zip extraction, time ranges, a two-key storage and a resettable timer. ServiceProvider
 * is static, so the IClock registration is removed right after it is checked. Zip output and
 * extracted files go to a temp folder named with a fresh Guid.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using ICSharpCode.SharpZipLib.Zip;
using Utils.Common;
using Utils.Common.Collections;
using Utils.Common.Collections.Synchronized;
using Utils.Common.Compression;
using Xunit;

namespace Tests.Utils
{
	/// <summary>
	/// Helpers the other parts rest on.
	/// </summary>
	public class HelpersTests
	{
		/// <summary>
		/// GetDisplayName reads this attribute back.
		/// </summary>
		[DisplayName("Order book")]
		private sealed class Book { }

		private interface IClock { }
		private sealed class Clock : IClock { }

		/// <summary>
		/// Reports that it can't seek, so the zip writer below treats its output as forward-only.
		/// </summary>
		private sealed class ForwardOnlyStream : MemoryStream
		{
			public override bool CanSeek => false;
		}

		/// <summary>
		/// Public, with a Next link, so that chains and self-loops can be built for the reflection
		/// helpers.
		/// </summary>
		public sealed class Node
		{
			public string Name { get; set; }
			public Node Next { get; set; }
		}

		[Fact]
		public void HelpersDoTheirJobs()
		{
			var dict = new SyncDictionary<string, int>();
			Assert.Equal(3, dict.GetOrAdd("a", k => 3));
			// The key already exists, so the second factory is not used and the value stays 3.
			Assert.Equal(3, dict.GetOrAdd("a", k => 4));
			Assert.Equal(new[] { 3 }, dict.Cache);

			var ids = new IdGenerator(100);
			// The generator starts after its seed, and both getters draw from one sequence: 101 as
			// a number, then 102 as text.
			Assert.Equal(101, ids.GetLong());
			Assert.Equal("102", ids.GetString());

			ServiceProvider.Register<IClock>(new Clock());
			Assert.IsType<Clock>(ServiceProvider.Get<IClock>());
			ServiceProvider.UnRegister<IClock>();

			// 1.50m has a scale of 2, so the trailing zero counts as a digit.
			Assert.Equal(2, 1.50m.GetDigits());
			// Rounds up to the next multiple of 0.05: 1.21 becomes 1.25.
			Assert.Equal(1.25m, 1.21m.RoundUp(0.05m));
			Assert.Equal("Order book", typeof(Book).GetDisplayName());
		}

		[Fact]
		public void CryptoAndZip()
		{
			var salt = "salt-value".ToBytes();
			var secret = "top secret".ToBytes();
			var encrypted = secret.Encrypt("pass", salt);
			Assert.NotEqual(secret, encrypted);
			// Decrypting needs the same password and salt as encrypting.
			Assert.Equal(secret, encrypted.Decrypt("pass", salt));

			using (var rsa = new RSACryptoServiceProvider(1024))
			{
				// ExportCspBlob(true) includes the private key used for signing, and the check
				// uses the public-only blob.
				var sign = secret.GetSign(rsa.ExportCspBlob(true));
				Assert.True(secret.CheckSign(sign, rsa.ExportCspBlob(false)));
				Assert.False("other".ToBytes().CheckSign(sign, rsa.ExportCspBlob(false)));
			}

			var zip = new MemoryStream();
			using (var output = new ZipOutputStream(zip) { IsStreamOwner = false })
			{
				var data = new byte[5000];
				new Random(1).NextBytes(data);
				output.PutNextEntry(new ZipEntry("docs/readme.txt"));
				output.Write(data, 0, data.Length);
				// An entry with no data still becomes a file when extracted.
				output.PutNextEntry(new ZipEntry("empty.txt"));
			}

			// CreateIfNotExists returns the path, so it can be used as the target folder directly.
			var dir = Path.Combine(Path.GetTempPath(), "utils-zip-" + Guid.NewGuid().ToString("N")).CreateIfNotExists();
			zip.ToArray().ExtractZipTo(dir);

			// The entry's docs folder is created under the target folder.
			Assert.Equal(5000, new FileInfo(Path.Combine(dir, "docs", "readme.txt")).Length);
			Assert.True(File.Exists(Path.Combine(dir, "empty.txt")));

			// An archive written to a stream that can't seek keeps no sizes in its local headers.
			var streamed = new ForwardOnlyStream();
			using (var output = new ZipOutputStream(streamed) { IsStreamOwner = false })
			{
				output.PutNextEntry(new ZipEntry("streamed.txt"));
				output.Write(new byte[3000], 0, 3000);
			}

			streamed.ToArray().ExtractZipTo(dir);
			Assert.Equal(3000, new FileInfo(Path.Combine(dir, "streamed.txt")).Length);
		}

		[Fact]
		public void ReflectionComparesByContentAndStopsAtCycles()
		{
			Assert.False("abc".ReflectionEquals("abd"));
			Assert.False(new[] { 1, 2 }.ToList().ReflectionEquals(new[] { 1, 3 }.ToList()));
			Assert.True(new[] { 1, 2 }.ToList().ReflectionEquals(new[] { 1, 2 }.ToList()));

			var first = new Node { Name = "a" };
			// Both object graphs are cyclic. first points to itself, and second ends in a node
			// that points to itself; their names differ at the second node, a against b.
			first.Next = first;
			var second = new Node { Name = "a", Next = new Node { Name = "b" } };
			second.Next.Next = second.Next;
			// The string is built even though the chain loops back to itself.
			Assert.Contains("Name: a", first.ReflectionToString());
			Assert.False(first.ReflectionEquals(second));
		}

		[Fact]
		public void TimeRangeCrossingMidnight()
		{
			var day = new DateTime(2024, 3, 1);
			var from = TimeSpan.FromHours(22);
			var to = TimeSpan.FromHours(6);

			// With a start after the end, the range wraps past midnight: 23 and 5 are inside, the
			// start hour 22 counts as inside, and 12 and 21 are outside.
			Assert.True(day.AddHours(23).IsInTimeRange(from, to));
			Assert.True(day.AddHours(5).IsInTimeRange(from, to));
			Assert.True(day.AddHours(22).IsInTimeRange(from, to));
			Assert.False(day.AddHours(12).IsInTimeRange(from, to));
			Assert.False(day.AddHours(21).IsInTimeRange(from, to));

			// With the start before the end, the range is an ordinary span within one day.
			Assert.True(day.AddHours(12).IsInTimeRange(TimeSpan.FromHours(10), TimeSpan.FromHours(18)));
			Assert.False(day.AddHours(19).IsInTimeRange(TimeSpan.FromHours(10), TimeSpan.FromHours(18)));

			// The n-th weekday of a month, also when the month starts on that weekday.
			Assert.Equal(new DateTime(2026, 11, 1), new DateTime(2026, 11, 5).GetDayInMonth(DayOfWeek.Sunday, 1));
			// The day passed in only selects the month: a date on the 5th still yields the 1st
			// when the month begins on that weekday.
			Assert.Equal(new DateTime(2026, 3, 20), new DateTime(2026, 3, 1).GetDayInMonth(DayOfWeek.Friday, 3));
		}

		[Fact]
		public void MultiKeyStorageValuesFollowGetOrAdd()
		{
			var storage = new MultiKeyStorage<int, string, object>();
			// GetOrAdd takes two keys and a factory.
			var first = storage.GetOrAdd(1, "one", () => new object());
			Assert.Equal(new[] { first }, storage.Values);

			var second = storage.GetOrAdd(2, "two", () => new object());
			// A match on the second key returns the stored value, and no new object is kept.
			Assert.Same(first, storage.GetOrAdd(3, "one", () => new object()));
			// Values has one entry for each first key, three here, even though the third call
			// returned the existing value.
			Assert.Equal(3, storage.Values.Length);
			Assert.Contains(second, storage.Values);
		}

		/// <summary>
		/// Polls every 10 ms for up to 10 seconds and returns quietly on timeout, so the asserts
		/// that follow catch a miss.
		/// </summary>
		private static void WaitFor(Func<bool> condition)
		{
			var until = DateTime.UtcNow.AddSeconds(10);
			while (!condition() && DateTime.UtcNow < until)
				Thread.Sleep(10);
		}

		[Fact]
		public void ResettableTimerFiresOnceAfterTheLastReset()
		{
			var fired = 0;
			using (var timer = new ResettableTimer { Period = TimeSpan.FromMilliseconds(100) })
			{
				timer.Activated += () => Interlocked.Increment(ref fired);

				// The second Reset comes 30 ms in and restarts the 100 ms period, so the timer
				// fires once; the 300 ms sleep shows that no second activation follows.
				timer.Reset();
				Thread.Sleep(30);
				timer.Reset();
				WaitFor(() => fired > 0);
				Thread.Sleep(300);
				Assert.Equal(1, fired);

				timer.Reset();
				// Flush after a Reset gives one more activation, for two in total.
				timer.Flush();
				WaitFor(() => fired > 1);
				Assert.Equal(2, fired);
			}
		}
	}
}
