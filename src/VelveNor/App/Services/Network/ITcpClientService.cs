/*
 * Contract for one outgoing TCP connection: connect with a timeout, send and disconnect, with
 * events for received bytes, status changes and errors.
 */
using VelveNor.App.Models;

namespace VelveNor.App.Services.Network;

public interface ITcpClientService
{
    ConnectionStatus Status { get; }

    bool IsConnected { get; }

    string Endpoint { get; }

    event EventHandler<byte[]>? DataReceived;

    event EventHandler<ConnectionStatus>? StatusChanged;

    event EventHandler<string>? ErrorOccurred;

    Task ConnectAsync(string host, int port, int timeoutMs);

    Task DisconnectAsync();

    Task SendAsync(byte[] data);
}
