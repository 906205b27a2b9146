/*
 * Client connection states; Connecting is zero, so it is the default value.
 */
namespace Utils.Common.Network.Client
{
    public enum ConnectionStates
    {
        Connecting,
        Connected,
        
        Disconnecting,
        Disconnected,
        
        Reconnecting
    }
}
