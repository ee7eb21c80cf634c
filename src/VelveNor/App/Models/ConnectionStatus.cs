/*
 * Lifecycle states shared by the TCP, UDP and serial services.
 */
namespace VelveNor.App.Models;

public enum ConnectionStatus
{
    Disconnected,
    Connecting,
    Connected,
    Listening
}
