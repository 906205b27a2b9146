/*
 * Extension helpers that parse "host:port" strings into IPEndPoint or DnsEndPoint values and read
 * the address and port back from those two types. They also compare endpoints by their host:port
 * text. A Win32 interop call changes a flag on a socket handle.
 */
namespace Utils.Common.Network
{
	using System;
	using System.Globalization;
	using System.Net;
	using System.Net.Sockets;
	using System.Runtime.InteropServices;

	public static class NetworkExtensions
	{
		#region Extension methods

		public static EndPoint ToEndPoint(this string value)
		{
			if (value.IsNullOrEmpty())
				return null;

			var index = value.LastIndexOf(':');

			if (index == -1)
				throw new ArgumentException("Invalid endpoint format.");

			var address = value.Substring(0, index);
			var port = value.Substring(index + 1).ToInt32Invariant(NumberStyles.Integer);

			if (port == null)
				throw new ArgumentException("Invalid endpoint format.");

			IPAddress ip;

			return !IPAddress.TryParse(address, out ip) ?
				(EndPoint)new DnsEndPoint(address, port.Value) : new IPEndPoint(ip, port.Value);
		}

		public static string GetAddress(this EndPoint endPoint)
		{
			if (endPoint == null)
				throw new ArgumentNullException("endPoint");

			var ep = endPoint as IPEndPoint;

			if (ep != null)
				return ep.Address.ToString();

			var ep2 = endPoint as DnsEndPoint;

			if (ep2 != null)
				return ep2.Host;

			throw new ArgumentException(string.Format("Invalid endpoint type '{0}'.", endPoint));
		}

		public static string GetAddressWithPort(this EndPoint endPoint)
		{
			if (endPoint == null)
				throw new ArgumentNullException("endPoint");

			var ep = endPoint as DnsEndPoint;

			// DnsEndPoint is formatted by hand because its ToString also includes the address
			// family, while IPEndPoint's ToString already gives address:port.
			return ep != null ? string.Format("{0}:{1}", ep.Host, ep.Port) : endPoint.ToString();
		}

		public static int GetPort(this EndPoint endPoint)
		{
			if (endPoint == null)
				throw new ArgumentNullException("endPoint");

			var ep = endPoint as IPEndPoint;

			if (ep != null)
				return ep.Port;

			var ep2 = endPoint as DnsEndPoint;

			if (ep2 != null)
				return ep2.Port;

			throw new ArgumentException(string.Format("Invalid endpoint type '{0}'.", endPoint));
		}

		public static bool IsEqualTo(this EndPoint endPoint, string value)
		{
			if (endPoint == null)
				throw new ArgumentNullException("endPoint");

			return endPoint.GetAddressWithPort().CompareInvariant(value);
		}

		public static bool IsEqualTo(this EndPoint endPoint, EndPoint value)
		{
			if (endPoint == null)
				throw new ArgumentNullException("endPoint");

			return endPoint.GetAddressWithPort().CompareInvariant(value.GetAddressWithPort());
		}

		public static void MakeNotInheritable(this Socket socket)
		{
			if (socket == null)
				throw new ArgumentNullException("socket");

			// Mask 0x1 picks which handle flag changes, and the flags value 0 turns it off.
			SetHandleInformation(
				(IntPtr)socket.Handle,
				0x00000001,
				0x00000000);
		}

		[DllImport("kernel32.dll", SetLastError = true)]
		private static extern bool SetHandleInformation(IntPtr hObject, uint dwMask, uint dwFlags);

		#endregion
	}
}
