namespace VelveNor.App.Services.Network;

public sealed class UdpDataReceivedEventArgs : EventArgs
{
    public string SenderIp { get; init; } = string.Empty;
    public int SenderPort { get; init; }
    public DateTime Timestamp { get; init; }
    public byte[] Data { get; init; } = [];
}
