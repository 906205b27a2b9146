/*
 * Event data carrying one Version string, null until someone sets it.
 */
using System;

namespace Utils.Common.AutomaticUpdater
{
	public class SuccessArgs : EventArgs
	{
		private string _mVersion;

		public string Version
		{
			get
			{
				return _mVersion;
			}
			set
			{
				_mVersion = value;
			}
		}
	}
}
