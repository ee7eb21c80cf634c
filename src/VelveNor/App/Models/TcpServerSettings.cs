/*
 * Defaults for the TCP server: listen port and echo.
 */
namespace VelveNor.App.Models;

public sealed class TcpServerSettings
{
    public int DefaultListenPort { get; set; } = 5000;
    public bool ServerEchoDefault { get; set; }
}
