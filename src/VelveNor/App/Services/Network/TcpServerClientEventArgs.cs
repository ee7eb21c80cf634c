namespace VelveNor.App.Services.Network;

public sealed class TcpServerClientEventArgs : EventArgs
{
    public string ClientId { get; init; } = string.Empty;
    public string Endpoint { get; init; } = string.Empty;
    public byte[] Data { get; init; } = [];
}
