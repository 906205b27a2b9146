/*
 * Unrelated extension helpers in one static class, several of them reaching outside plain managed
 * code through reflection, a SHA-256 provider or user32 SendMessage on a process window.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;

namespace Utils.Common
{

	public static class CommonExtensions
	{
		#region DLL

		[DllImport("user32.dll")]
		public static extern int SendMessage(IntPtr hwnd, int message, int wParam, IntPtr lParam);

		[DllImport("kernel32.dll")]
		public static extern uint GetLastError();

		#endregion

		/// <summary>
		/// A null value throws, but a value that isn't a T is skipped quietly; e.g. a string with T
		/// = Stream runs nothing.
		/// </summary>
		public static void DoIf<T>(this object value, Action<T> action) where T : class
		{
			if (value == null) throw new ArgumentNullException("value");
			if (action == null) throw new ArgumentNullException("action");

			var obj = value as T;

			if (obj == null)
				return;

			action(obj);
		}

		public static T MemberwiseClone<T>(this T obj) where T : class
		{
			if (obj == null)
				return null;

			// MemberwiseClone is protected on object, so reflection with NonPublic | Instance
			// finds it. The copy is shallow and shares reference fields with the source.
			var mi = obj.GetType().GetMethod("MemberwiseClone", BindingFlags.NonPublic | BindingFlags.Instance);

			return mi == null ? null : (T)mi.Invoke(obj, null);
		}

		public static Int64 GetInt64HashCode(this string value)
		{
			if (value == null) throw new ArgumentNullException("value");

			try
			{
				Int64 hashCode = 0;

				if (!string.IsNullOrEmpty(value))
				{
					// Generate hash value with SHA256.
					//
					var b         = Encoding.Unicode.GetBytes(value);
					var sha       = new SHA256CryptoServiceProvider();
					var hashValue = sha.ComputeHash(b);

					// XOR hash together as Int64.
					//
					var hashCode1 = BitConverter.ToInt64(hashValue, 0);
					var hashCode2 = BitConverter.ToInt64(hashValue, 8);
					var hashCode3 = BitConverter.ToInt64(hashValue, 24);

					// Combines digest bytes 0–7, 8–15 and 24–31, each read as an Int64 in machine
					// byte order.
					hashCode = hashCode1 ^ hashCode2 ^ hashCode3;
				}

				return hashCode;
			}
			catch
			{
				// Any failure, e.g. the provider being unavailable, falls back to the 32-bit
				// string.GetHashCode widened to Int64.
				return value.GetHashCode();
			}
		}

		/// <summary>
		/// Because this is an iterator, the enum check runs only when enumeration starts, and the
		/// cast through object to int works only for int-backed enums. Each defined member sharing
		/// a bit with the value is yielded: with A = 1, B = 2 and AB = 3, passing A yields A and
		/// AB, and a zero member never appears.
		/// </summary>
		public static IEnumerable<T> GetFlags<T>(this T flags)
		{
			if (!typeof(T).IsEnum)
				throw new ArgumentException(typeof(T).GetTypeName() + " is not an Enum");

			var value = (int)(object)flags;

			foreach (Enum enumValue in Enum.GetValues(typeof(T)))
				if (((int)(object)enumValue & value) != 0)
					yield return (T)(object)enumValue;
		}
		

		/// <summary>
		/// For example, 0m gives 1, 0m with 10 gives 10, and 5m stays 5.
		/// </summary>
		public static decimal IfZero(this decimal value, decimal defaultValue = 1)
		{
			return value == 0 ? defaultValue : value;
		}

		public static void SetProcessIcon(this Process process, string path)
		{
			if (process == null) throw new ArgumentNullException("process");
			if (path == null) throw new ArgumentNullException("path");

			var icon = new Icon(path);

			// set icon for task bar
			//
			const int WM_SETICON = 0x80;
			// wParam 0 and 1 are the Win32 ICON_SMALL and ICON_BIG slots.
			SendMessage(process.MainWindowHandle, WM_SETICON, 0, new Icon(path).Handle);
			GetLastError();

			// set icon for alt+tab menu
			//
			SendMessage(process.MainWindowHandle, WM_SETICON, 1, new Icon(path).Handle);
		}
	}
}
