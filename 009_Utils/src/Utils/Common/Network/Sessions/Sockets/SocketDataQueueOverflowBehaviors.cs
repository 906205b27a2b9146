/*
 * Options for socket data queue overflow; RaiseError is zero, the default.
 */
namespace Utils.Common.Network.Sessions.Sockets
{
    public enum SocketDataQueueOverflowBehaviors
    {
        RaiseError,
        CloseConnection,
        DropMessage,
        RetrySendData
    }
}
