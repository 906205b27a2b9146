/*
 * Declares a server that starts and stops on an endpoint and reports sessions opening and closing.
 * The generic form adds typed incoming messages per session, sending to one or many sessions, and
 * closing one.
 */
using System;
using System.Collections.Generic;
using System.Net;
using Utils.Common.Network.Sessions;

namespace Utils.Common.Network.Server
{
    public interface IServer
    {
        bool IsStarted { get; }
        EndPoint EndPoint { get; set; }
        event Action<INetworkSession> SessionOpened;
        event Action<INetworkSession> SessionClosed;

        void Start();
        void Stop();
    }

    public interface IServer<in TRequest, out TResponse> : IServer
    {
        event Action<INetworkSession, TResponse> NewMessage;

        void Send(INetworkSession session, TRequest request);
        void Send(IEnumerable<INetworkSession> sessions, TRequest request);
        void Close(INetworkSession session);
    }
}
