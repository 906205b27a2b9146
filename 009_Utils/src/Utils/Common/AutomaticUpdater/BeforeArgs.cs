/*
 * Event data carrying a Cancel flag that handlers may set; it starts false.
 */
using System;

namespace Utils.Common.AutomaticUpdater
{
	public class BeforeArgs : EventArgs
	{
		private bool _mCancel;

		public bool Cancel
		{
			get
			{
				return _mCancel;
			}
			set
			{
				_mCancel = value;
			}
		}
	}
}
