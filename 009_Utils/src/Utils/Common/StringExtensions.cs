/*
 * Gathers small string helpers: null and whitespace tests, formatting, string-to-byte conversion
 * that defaults to UTF-8, lower-case hex, invariant-culture number formatting and parsing, and
 * SecureString handling. ToProtectedString and ToSecureString form a round trip: the former
 * encrypts with DPAPI for the current user and prefixes the Base64 result, the latter recognises
 * that prefix and decrypts before filling the SecureString.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Cryptography;
using System.Text;

namespace Utils.Common
{
	public static class StringExtensions
	{
		public static bool IsNullOrEmpty(this string value) => string.IsNullOrEmpty(value);

		public static bool IsNullOrWhiteSpace(this string value) => string.IsNullOrWhiteSpace(value);

		/// <summary>
		/// Same as <see cref="string.Format(string, object[])"/>.
		/// </summary>
		public static string Put(this string format, params object[] args) => string.Format(format, args);

		public static StringBuilder AppendLine(this StringBuilder builder, string format, params object[] args)
		{
			return builder.AppendFormat(format, args).AppendLine();
		}

		public static string Join<T>(this IEnumerable<T> items, string separator) => string.Join(separator, items);

		/// <summary>
		/// Case-insensitive invariant equality.
		/// </summary>
		public static bool CompareInvariant(this string value, string other)
		{
			return string.Equals(value, other, StringComparison.InvariantCultureIgnoreCase);
		}

		public static byte[] ToBytes(this string value, Encoding encoding = null) => (encoding ?? Encoding.UTF8).GetBytes(value);

		public static string GetString(this byte[] data, Encoding encoding = null) => (encoding ?? Encoding.UTF8).GetString(data);

		public static string ToHexString(this byte[] data)
		{
			// Two hex digits per byte, lower-case: {0x0A, 0xFF} gives "0aff"; the capacity is
			// sized for exactly that.
			var sb = new StringBuilder(data.Length * 2);

			foreach (var b in data)
				sb.Append(b.ToString("x2"));

			return sb.ToString();
		}

		public static string ToInvariantString(this long value) => value.ToString(CultureInfo.InvariantCulture);

		public static string ToInvariantString(this decimal value) => value.ToString(CultureInfo.InvariantCulture);

		public static int? ToInt32Invariant(this string value, NumberStyles styles)
		{
			// Returns null instead of throwing when the text does not parse under the given
			// styles.
			return int.TryParse(value, styles, CultureInfo.InvariantCulture, out var result) ? result : (int?)null;
		}

		#region SecureString

		/// <summary>
		/// Marks the text written by <see cref="ToProtectedString"/>.
		/// </summary>
		private const string _protectedPrefix = "protected:";

		/// <summary>
		/// Plain text, or the form written by <see cref="ToProtectedString"/>, into a <see cref="SecureString"/>.
		/// </summary>
		public static SecureString ToSecureString(this string value)
		{
			if (value == null)
				return null;

			// Ordinal, case-sensitive prefix test; text without the prefix is taken as plain
			// characters.
			if (value.StartsWith(_protectedPrefix, StringComparison.Ordinal))
			{
				// Current-user scope means only the same Windows user that called
				// ToProtectedString can read it back; malformed Base64 throws FormatException.
				var bytes = ProtectedData.Unprotect(Convert.FromBase64String(value.Substring(_protectedPrefix.Length)), null, DataProtectionScope.CurrentUser);
				value = Encoding.UTF8.GetString(bytes);
			}

			var secure = new SecureString();

			foreach (var c in value)
				secure.AppendChar(c);

			// Read-only so callers cannot change the returned SecureString.
			secure.MakeReadOnly();
			return secure;
		}

		public static string ToSimpleString(this SecureString value)
		{
			if (value == null)
				return null;

			var ptr = Marshal.SecureStringToGlobalAllocUnicode(value);

			try
			{
				return Marshal.PtrToStringUni(ptr);
			}
			finally
			{
				// Zeroes the unmanaged copy before freeing it, even when PtrToStringUni throws.
				Marshal.ZeroFreeGlobalAllocUnicode(ptr);
			}
		}

		/// <summary>
		/// The text encrypted for the current user (DPAPI).
		/// </summary>
		public static string ToProtectedString(this SecureString value)
		{
			if (value == null)
				return null;

			var bytes = ProtectedData.Protect(Encoding.UTF8.GetBytes(value.ToSimpleString()), null, DataProtectionScope.CurrentUser);
			return _protectedPrefix + Convert.ToBase64String(bytes);
		}

		#endregion
	}
}
