/*
 * Runs a connector's async operations on the thread that processes its message queue.
 * ConnectorSynchronizationContext turns Post and Send into AsyncConnectorMessage items handed to
 * Enqueue. OnProcess, running on the processing thread, records that thread's id, installs the
 * context there and invokes each callback. The awaitable facades let code move onto that thread
 * with await SwitchToConnectorThreadAsync(), or defer itself to a later message with await
 * WaitConnectorQueueAsync(). The sealed order and market-data overrides start the abstract async
 * versions, then log and report any exception they throw.
 */
#region Using Directives

using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

using Utils.Common.Logging;

#endregion

namespace OBVENO.DataFeedsCore
{
	/// <summary>
	/// One queued unit of work: a callback and its argument, plus an optional event that Send waits
	/// on.
	/// </summary>
	public class AsyncConnectorMessage
	{
		#region Public Properties

		public SendOrPostCallback Callback
		{
			get => callback;
			set => callback = value;
		}

		public object State
		{
			get => state;
			set => state = value;
		}

		public ManualResetEvent Sync
		{
			get => sync;
			set => sync = value;
		}

		/// <summary>
		/// True for the empty message OnConnect enqueues, which carries no work and only triggers
		/// thread setup in OnProcess.
		/// </summary>
		public bool IsSetupMessage => Callback is null && State is null && Sync is null;

		#endregion

		#region Private fields

		private SendOrPostCallback callback;
		private object             state;
		private ManualResetEvent   sync;

		#endregion
	}

	public abstract class AsyncConnector<TPortfolioKey, TSecurityKey> :
		BaseConnector<AsyncConnectorMessage, TPortfolioKey,
			TSecurityKey, SecurityPositionManager>
	{
		#region Nested types

		/// <summary>
		/// Makes the connector context awaitable: await on this object gets a fresh
		/// SynchronizationContextAwaiter bound to that context.
		/// </summary>
		public class AsyncAwaiterFacade
		{
			#region Public and internal methods

			public SynchronizationContextAwaiter GetAwaiter() => new SynchronizationContextAwaiter(context);

			#endregion

			#region Constructors and destructors

			public AsyncAwaiterFacade(SynchronizationContext context)
			{
				this.context = context;
			}

			#endregion

			#region Private fields

			private readonly SynchronizationContext context;

			#endregion
		}

		public class AsyncAwaiterQueueFacade
		{
			#region Public and internal methods

			public SynchronizationContextQueueAwaiter GetAwaiter() => new SynchronizationContextQueueAwaiter(context);

			#endregion

			#region Constructors and destructors

			public AsyncAwaiterQueueFacade(SynchronizationContext context)
			{
				this.context = context;
			}

			#endregion

			#region Private fields

			private readonly SynchronizationContext context;

			#endregion
		}

		public class ConnectorSynchronizationContext : SynchronizationContext
		{
			/// <summary>
			/// The callback runs later, when OnProcess handles the message; the caller returns at
			/// once.
			/// </summary>
			public override void Post(SendOrPostCallback d, object state)
			{
				connector.Enqueue(new AsyncConnectorMessage
				{
					Callback = d,
					State = state
				});
			}

			public override void Send(SendOrPostCallback d, object state)
			{
				// The caller blocks until OnProcess has run the callback and set this event, which
				// happens even if the callback throws.
				var sync = new ManualResetEvent(false);
				connector.Enqueue(new AsyncConnectorMessage
				{
					Callback = d,
					State    = state,
					Sync     = sync
				});
				sync.WaitOne();
			}

			/// <summary>
			/// A copy still targets the same connector, so work posted through it goes to the same
			/// queue.
			/// </summary>
			public override SynchronizationContext CreateCopy() => new ConnectorSynchronizationContext(connector);

			#region Constructors and destructors

			public ConnectorSynchronizationContext(AsyncConnector<TPortfolioKey, TSecurityKey> connector)
			{
				if (connector is null)
					throw new ArgumentNullException(nameof(connector));
				this.connector = connector;
			}

			#endregion

			#region Private fields

			private readonly AsyncConnector<TPortfolioKey, TSecurityKey> connector;

			#endregion
		}

		public readonly struct SynchronizationContextAwaiter : INotifyCompletion
		{
			#region Public Properties

			/// <summary>
			/// Already under this context, as on the connector thread once OnProcess installed it,
			/// the await continues inline with no message queued.
			/// </summary>
			public bool IsCompleted => context == SynchronizationContext.Current;

			#endregion

			#region Public and internal methods

			/// <summary>
			/// The continuation itself is passed as the state, so one lambda serves every
			/// continuation; it runs when the posted message is processed.
			/// </summary>
			public void OnCompleted(Action continuation) => context.Post(s => ((Action) s)(), continuation);

			public void GetResult()
			{
			}

			#endregion

			#region Constructors and destructors

			public SynchronizationContextAwaiter(SynchronizationContext context)
			{
				this.context = context;
			}

			#endregion

			#region Private fields

			private readonly SynchronizationContext context;

			#endregion
		}

		public readonly struct SynchronizationContextQueueAwaiter : INotifyCompletion
		{
			#region Public Properties

			/// <summary>
			/// Never completed, so even on the connector thread the rest of the awaiting method is
			/// deferred to a new queued message instead of running inline.
			/// </summary>
			public bool IsCompleted => false;

			#endregion

			#region Public and internal methods

			public void OnCompleted(Action continuation) => context.Post(s => ((Action) s)(), continuation);

			public void GetResult()
			{
			}

			#endregion

			#region Constructors and destructors

			public SynchronizationContextQueueAwaiter(SynchronizationContext context)
			{
				this.context = context;
			}

			#endregion

			#region Private fields

			private readonly SynchronizationContext context;

			#endregion
		}

		#endregion

		#region Public Properties

		public int ConnectorThreadId => connectorThreadId;

		#endregion

		#region Protected methods

		protected abstract Task OnSubscribeMarketDataAsync(Security security, SubscriptionType subscriptionTypes);

		protected abstract Task OnUnsubscribeMarketDataAsync(Security security, SubscriptionType subscriptionTypes);

		protected abstract Task OnSearchSecuritiesAsync(SecurityFilter filter);

		protected abstract Task OnRegisterOrderAsync(Order filter);

		protected abstract Task OnCancelOrderAsync(Order order, long extId);

		#endregion

		#region Constructors and destructors

		protected AsyncConnector(long initialId, bool allowDisconnectOnConnecting) : base(initialId, allowDisconnectOnConnecting)
		{
			// One context per connector; both facades share it, so every awaiter posts to this
			// connector's queue.
			sync    = new ConnectorSynchronizationContext(this);
			facade  = new AsyncAwaiterFacade(sync);
			qfacade = new AsyncAwaiterQueueFacade(sync);
		}

		#endregion

		#region Private methods

		private AsyncAwaiterFacade ConnectorThreadContextAwaiter() => facade;

		private AsyncAwaiterQueueFacade ConnectorThreadQueueContextAwaiter() => qfacade;

		private void SetConnectorThreadId(int threadId)
		{
			connectorThreadId = threadId;
		}

		public AsyncAwaiterFacade SwitchToConnectorThreadAsync() => ConnectorThreadContextAwaiter();

		public AsyncAwaiterQueueFacade WaitConnectorQueueAsync() => ConnectorThreadQueueContextAwaiter();

		protected override void OnConnect()
		{
			base.OnConnect();
			// This empty message makes the processing thread record its id and install the context
			// as soon as it handles the message.
			Enqueue(new AsyncConnectorMessage());
		}

		protected sealed override void OnProcess(AsyncConnectorMessage message)
		{
			// connectorThreadId starts at 0, so on the first message, say on thread 7, it becomes
			// 7 and the context is installed; later messages on thread 7 skip this, while a switch
			// to another thread installs it there again.
			if (ConnectorThreadId != Thread.CurrentThread.ManagedThreadId)
			{
				SetConnectorThreadId(Thread.CurrentThread.ManagedThreadId);
				SynchronizationContext.SetSynchronizationContext(sync);
			}

			// The setup message has no callback; its only effect was the thread setup above.
			if (message.IsSetupMessage)
				return;

			if (message.Callback is null)
				throw new InvalidOperationException("AsyncConnector message is mailformed");

			try
			{
				message.Callback?.Invoke(message.State);
			}
			finally
			{
				// Sync is set whether or not the callback throws, so a blocked Send caller resumes.
				message.Sync?.Set();
			}
		}

		/// <summary>
		/// Exceptions from the async implementation, including those after its first await, are
		/// caught here, logged and reported as a failed subscribe result for this one security.
		/// </summary>
		protected sealed override async void OnSubscribeMarketData(Security security, SubscriptionType subscriptionTypes)
		{
			try
			{
				await OnSubscribeMarketDataAsync(security, subscriptionTypes);
			}
			catch (Exception e)
			{
				this.LogError($"Subscribe to {security} error", e);
				RaiseSubscribeMarketDataResult(new[]
				{
					security
				}, e);
			}
		}

		protected sealed override async void OnUnsubscribeMarketData(Security security, SubscriptionType subscriptionTypes)
		{
			try
			{
				await OnUnsubscribeMarketDataAsync(security, subscriptionTypes);
			}
			catch (Exception e)
			{
				this.LogError($"Unsubscribe from {security} error", e);
				RaiseUnsubscribeMarketDataResult(new[]
				{
					security
				}, e);
			}
		}

		protected sealed override async void OnSearchSecurities(SecurityFilter filter)
		{
			try
			{
				await OnSearchSecuritiesAsync(filter);
			}
			catch (Exception e)
			{
				this.LogError("Search securities error", e);
				// A failed search reports an empty security list along with the exception.
				RaiseSearchSecuritiesResult(filter, e, Enumerable.Empty<Security>());
			}
		}

		protected sealed override async void OnRegisterOrder(Order order)
		{
			try
			{
				await OnRegisterOrderAsync(order);
			}
			catch (Exception e)
			{
				this.LogError("Register order error", e);
				// Failures are reported through ProcessOrderError with the order's ExtId and the
				// exception message.
				ProcessOrderError(order.ExtId, e.Message);
			}
		}

		protected sealed override async void OnCancelOrder(Order order, long extId)
		{
			try
			{
				await OnCancelOrderAsync(order, extId);
			}
			catch (Exception e)
			{
				this.LogError("Cancel order error", e);
				ProcessOrderError(order.ExtId, e.Message);
			}
		}

		#endregion

		#region Private fields

		private readonly SynchronizationContext      sync;
		private readonly AsyncAwaiterFacade          facade;
		private readonly AsyncAwaiterQueueFacade     qfacade;
		private          int                         connectorThreadId;

		#endregion
	}
}
