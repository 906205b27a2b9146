/*
 * Lets async code move onto the thread that processes a given queue by awaiting
 * SwitchToQueueThreadAsync(). The awaiter posts the continuation to a SynchronizationContext whose
 * Post and Send wrap the callback in an AsyncWrapQueueMessage and hand it to the queue, with this
 * wrapper as processor. When Process runs a message it records the current thread and installs
 * that context on it, so later awaits there continue through the queue. An await already on that
 * context completes at once.
 */
namespace OBVENO.DataFeedsCore
{
using Utils.Common;
using Utils.Common.Queue;
using System;
using System.Runtime.CompilerServices;
using System.Threading;

public class QueueAsyncWrap : IQueueProcessor
{
	public class AsyncAwaiterFacade
	{
		private readonly SynchronizationContext _asyncContext;

		public AsyncAwaiterFacade(SynchronizationContext context)
		{
			this._asyncContext = context;
		}

		public QueueAsyncWrap.SynchronizationContextAwaiter GetAwaiter()
		{
			return new QueueAsyncWrap.SynchronizationContextAwaiter(this._asyncContext);
		}
	}

	public class QueueSynchronizationContext : SynchronizationContext
	{
		private readonly IQueue _queueToWrap;

		private readonly IQueueProcessor _asyncProcessor;

		public QueueSynchronizationContext(IQueue queue, IQueueProcessor processor)
		{
			if (queue == null)
			{
				throw new ArgumentNullException(StringHelper.Get("87DACF2EFCB01796E33BF430C8B8ABA8", 0x7));
			}
			this._queueToWrap = queue;
			this._asyncProcessor = processor;
		}

		public override void Post(SendOrPostCallback d, object state)
		{
			AsyncWrapQueueMessage item = new AsyncWrapQueueMessage();
			item.Callback = d;
			item.State = state;
			this._queueToWrap.Process(this._asyncProcessor, item);
		}

		public override void Send(SendOrPostCallback d, object state)
		{
			// Send blocks the caller until Process has run the callback and set this event.
			ManualResetEvent sync = new ManualResetEvent(false);
			this._queueToWrap.Process(this._asyncProcessor, new AsyncWrapQueueMessage
			{
				Callback = d,
				State = state,
				Sync = sync
			});
			sync.WaitOne();
		}

		public override SynchronizationContext CreateCopy()
		{
			// The copy wraps the same queue and processor but is a different object, so the
			// awaiter's IsCompleted is false under a copy.
			return new QueueAsyncWrap.QueueSynchronizationContext(this._queueToWrap, this._asyncProcessor);
		}
	}

	public readonly struct SynchronizationContextAwaiter : INotifyCompletion
	{
		private readonly SynchronizationContext _context;

		/// <summary>
		/// The continuation travels as state, so one shared delegate serves every post.
		/// </summary>
		private static readonly SendOrPostCallback SynchronizationContextAwaiterActionCallback = delegate(object state)
		{
			((Action)state)();
		};

		public bool IsCompleted
		{
			get
			{
				// True when already running under this exact context, so await continues
				// synchronously without queueing.
				return this._context == SynchronizationContext.Current;
			}
		}

		public SynchronizationContextAwaiter(SynchronizationContext context)
		{
			this._context = context;
		}

		public void OnCompleted(Action continuation)
		{
			this._context.Post(QueueAsyncWrap.SynchronizationContextAwaiter.SynchronizationContextAwaiterActionCallback, continuation);
		}

		/// <summary>
		/// The await yields no value, so there is nothing to return or rethrow.
		/// </summary>
		public void GetResult()
		{
		}
	}

	private readonly SynchronizationContext _asyncContext;

	private readonly AsyncAwaiterFacade _asyncContextAwaiter;

	/// <summary>
	/// 0 until the first message; managed thread ids are positive, so the first Process call always
	/// installs the context.
	/// </summary>
	private int _mqQueueThreadId;

	public QueueAsyncWrap(IQueue queueToWrap)
	{
		this._asyncContext = new QueueAsyncWrap.QueueSynchronizationContext(queueToWrap, this);
		this._asyncContextAwaiter = new QueueAsyncWrap.AsyncAwaiterFacade(this._asyncContext);
	}

	private AsyncAwaiterFacade AsyncContextAwaiter()
	{
		return this._asyncContextAwaiter;
	}

	public AsyncAwaiterFacade SwitchToQueueThreadAsync()
	{
		return AsyncContextAwaiter();
	}

	public int QueueThreadId
	{
		get
		{
			return this._mqQueueThreadId;
		}
	}

	private void SetQueueThreadId(int value)
	{
		this._mqQueueThreadId = value;
	}

	public TimeSpan HeartbeatTimeout
	{
		get
		{
			return TimeSpan.Zero;
		}
	}

	public void Process(IQueueItem item)
	{
		// Items of other types are ignored.
		if (!(item is AsyncWrapQueueMessage asyncWrapQueueMessage))
		{
			return;
		}
		if (this.QueueThreadId != Thread.CurrentThread.ManagedThreadId)
		{
			this.SetQueueThreadId(Thread.CurrentThread.ManagedThreadId);
			SynchronizationContext.SetSynchronizationContext(this._asyncContext);
		}
		// A setup message only installs the context and thread id set above.
		if (asyncWrapQueueMessage.IsSetupMessage)
		{
			return;
		}
		if (asyncWrapQueueMessage.Callback == null)
		{
			throw new InvalidOperationException(StringHelper.Get("7AD712BF1CC2E3B28E71C750D388CD39", 0x9));
		}
		// The event is set in finally, so a waiting Send is released even when the callback
		// throws; the exception still propagates.
		try
		{
			asyncWrapQueueMessage.Callback(asyncWrapQueueMessage.State);
		}
		finally
		{
			ManualResetEvent sync = asyncWrapQueueMessage.Sync;
			if (sync != null)
			{
				sync.Set();
			}
		}
	}

	public void ProcessHeartbeat()
	{
	}
}
}
