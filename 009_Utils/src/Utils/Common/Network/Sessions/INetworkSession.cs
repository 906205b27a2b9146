/*
 * Declares one network connection: its endpoint, last activity time and liveness, events for open,
 * close, error and incoming bytes, and methods to open, close, send, send raw and ping.
 */
using System;
using System.Net;

namespace Utils.Common.Network.Sessions
{
    public interface INetworkSession
    {
        EndPoint EndPoint { get; }
        DateTime LastActiveTime { get; }
        bool IsAlive { get; }

        event Action Opened;
        event Action Closed;
        event Action<Exception> Error;
        event Action<byte[]> NewData;

        void Open();
        void Close();
        void Send(byte[] data);
        void SendRaw(byte[] data);
        void Ping();
    }
}
