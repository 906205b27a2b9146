/*
 * Event data describing a failure for display: a title and message, two flags, and an optional
 * link title and link address. Each property is a plain get/set over its own field with no checks,
 * so unset strings stay null and unset flags stay false.
 */
using System;

namespace Utils.Common.AutomaticUpdater
{
	public class FailArgs : EventArgs
	{
		private string _mErrorTitle;
		private string _mErrorMessage;
		private bool _mWyUpdatePrematureExit;
		private bool _mNet46Required;
		private string _mLinkTitle;
		private string _mLink;

		public string ErrorTitle
		{
			get
			{
				return _mErrorTitle;
			}
			set
			{
				_mErrorTitle = value;
			}
		}

		public string ErrorMessage
		{
			get
			{
				return _mErrorMessage;
			}
			set
			{
				_mErrorMessage = value;
			}
		}

		public bool WyUpdatePrematureExit
		{
			get
			{
				return _mWyUpdatePrematureExit;
			}
			set
			{
				_mWyUpdatePrematureExit = value;
			}
		}

		public bool Net46Required
		{
			get
			{
				return _mNet46Required;
			}
			set
			{
				_mNet46Required = value;
			}
		}

		public string LinkTitle
		{
			get
			{
				return _mLinkTitle;
			}
			set
			{
				_mLinkTitle = value;
			}
		}

		public string Link
		{
			get
			{
				return _mLink;
			}
			set
			{
				_mLink = value;
			}
		}
	}
}
