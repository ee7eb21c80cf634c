/*
 * Defaults for TCP client connections: host, port, timeout and auto-reconnect.
 */
namespace VelveNor.App.Models;

public sealed class TcpClientSettings
{
    public string DefaultHost { get; set; } = "127.0.0.1";
    public int DefaultPort { get; set; } = 23;
    public int DefaultTimeout { get; set; } = 5000;
    public bool AutoReconnectDefault { get; set; }
}
