/*
 * Message queue whose items are the messages themselves: CreateItem returns each one unchanged,
 * and OnProcess forwards it to the handler captured in OnStart and dropped in OnStop.
 */
namespace OBVENO.DataFeedsCore
{
    using System;

    using Utils.Common.Logging;

    /// <typeparam name="TMessage">Type of the messages, which will been processed.</typeparam>
    public sealed class SimpleMessageQueue<TMessage> : BaseMessageQueue<TMessage, TMessage>
    {
        private Action<TMessage> _handler;

        protected override TMessage CreateItem(IDataFeedConnector connector, TMessage message)
        {
            return message;
        }

        protected override void OnStart(IDataFeedConnector connector, Action<TMessage> handler)
        {
            _handler = handler;
        }

        /// <summary>
        /// Once the handler is dropped, items still processed only log a warning; the method always
        /// returns true.
        /// </summary>
        protected override bool OnStop(IDataFeedConnector connector)
        {
            _handler = null;

            return true;
        }

        protected override void OnProcess(TMessage item)
        {
            if (_handler != null)
                _handler(item);
            else
                this.LogWarn("Queue is already stopped but handler is called!");
        }
    }
}
