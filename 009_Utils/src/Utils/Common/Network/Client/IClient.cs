/*
 * Declares a network client that is also a logger source: connect and disconnect by endpoint, with
 * lifecycle and error events. The generic form adds sending requests and raising responses through
 * NewMessage.
 */
using System;
using System.Net;
using Utils.Common.Logging;

namespace Utils.Common.Network.Client
{
    public interface IClient : ILoggerSource
    {
        EndPoint EndPoint { get; set; }
        ConnectionStates ConnectionState { get; }

        event Action Connected;
        event Action Disconnected;
        event Action Reconnecting;
        event Action Reconnected;
        event Action<Exception> ConnectionError;

        void Connect();
        void Disconnect();
    }

    /// <summary>
    /// TRequest is contravariant and TResponse covariant.
    /// </summary>
    public interface IClient<in TRequest, out TResponse> : IClient, ILoggerSource
    {
        event Action<TResponse> NewMessage;
        void Send(TRequest request);
    }
}
