/*
 * A read-only view of a WebSocket session: its handshake context, id, protocol, start time and
 * connection state.
 */
using System;
using WebSocketSharp.Net.WebSockets;

namespace WebSocketSharp.Server
{
    /// <summary>
    /// Represents the abstract WebSocket session.
    /// </summary>
    public interface IWebSocketSession
    {
        #region Public Properties

        WebSocketContext Context { get; }
        string ID { get; }
        string Protocol { get; }
        DateTime StartTime { get; }
        WebSocketState State { get; }

        #endregion
    }
}
