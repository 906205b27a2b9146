/*
 * Carries the close details of a WebSocket connection to event handlers. The status code and
 * reason come from a wrapped CloseInfo, and whether the close was clean is set afterwards through
 * SetClean.
 */
using System;

namespace WebSocketSharp
{
	public class CloseEventArgs : EventArgs
	{
		#region Private Fields

		bool       _wasClean;
		CloseInfo  _payloadData;

		#endregion

		#region Internal Constructors

		internal CloseEventArgs ()
		{
			// With no code given, the close info is CloseInfo.NoStatus.
			_payloadData = CloseInfo.NoStatus;
		}

		internal CloseEventArgs (ushort code)
			: this (code, null)
		{
		}

		internal CloseEventArgs (CloseStatusCode code)
			: this ((ushort) code, null)
		{
		}

		internal CloseEventArgs (CloseInfo payloadData)
		{
			_payloadData = payloadData;
		}

		internal CloseEventArgs (ushort code, string reason)
		{
			_payloadData = new CloseInfo (code, reason);
		}

		internal CloseEventArgs (CloseStatusCode code, string reason)
			: this ((ushort) code, reason)
		{
		}

		#endregion

		#region Internal Methods

		internal CloseInfo GetCloseInfo ()
		{
			return _payloadData;
		}

		#endregion

		#region Public Properties

		public ushort Code {
			get {
				return _payloadData.GetCode ();
			}
		}

		public string Reason {
			get {
				// A null reason from the close info is reported as an empty string, so handlers
				// never see null here.
				return _payloadData.GetReason () != null
				       ? _payloadData.GetReason ()
				       : String.Empty;
			}
		}

		public bool WasClean {
			get {
				return _wasClean;
			}
		}

		#endregion

		#region Internal Methods

		/// <summary>
		/// WasClean stays false until this is called.
		/// </summary>
		internal void SetClean (bool value)
		{
			_wasClean = value;
		}

		#endregion
	}
}
