/*
 * Queue item holding a callback, its argument and an optional wait event, in the same shape as
 * AsyncConnectorMessage but implementing IQueueItem.
 */
#region Using Directives

using System;
using System.Threading;

using Utils.Common.Queue;

#endregion

namespace OBVENO.DataFeedsCore
{
	public class AsyncWrapQueueMessage : IQueueItem
	{
		#region Public Properties

		public SendOrPostCallback Callback { get => callback; set => callback = value; }
		public Object State { get => state; set => state = value; }
		public ManualResetEvent Sync { get => sync; set => sync = value; }


		/// <summary>
		/// All three fields null marks a setup item that carries no work.
		/// </summary>
		public Boolean IsSetupMessage => Callback == null && State == null && Sync == null;

		#endregion

		#region Private fields

		private SendOrPostCallback callback;
		private Object state;
		private ManualResetEvent sync;

		#endregion
	}
}
