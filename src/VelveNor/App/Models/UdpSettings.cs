namespace VelveNor.App.Models;

public sealed class UdpSettings
{
    public int DefaultLocalPort { get; set; } = 5001;
    public string DefaultRemoteHost { get; set; } = "127.0.0.1";
    public int DefaultRemotePort { get; set; } = 5002;
}
