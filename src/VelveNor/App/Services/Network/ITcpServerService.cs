/*
 * Contract for a TCP listener that tracks accepted clients by id, sends to one client or to all,
 * disconnects a client, and reports data, status and errors through events.
 */
using VelveNor.App.Models;

namespace VelveNor.App.Services.Network;

public interface ITcpServerService
{
    ConnectionStatus Status { get; }

    bool IsListening { get; }

    IReadOnlyList<ConnectedClientInfo> Clients { get; }

    event EventHandler<ConnectedClientInfo>? ClientConnected;

    /// <summary>
    /// Carries the id of the client that left.
    /// </summary>
    event EventHandler<string>? ClientDisconnected;

    event EventHandler<TcpServerClientEventArgs>? DataReceived;

    event EventHandler<ConnectionStatus>? StatusChanged;

    event EventHandler<string>? ErrorOccurred;

    Task StartAsync(int port);

    Task StopAsync();

    Task SendToClientAsync(string clientId, byte[] data);

    Task BroadcastAsync(byte[] data);

    Task DisconnectClientAsync(string clientId);
}
