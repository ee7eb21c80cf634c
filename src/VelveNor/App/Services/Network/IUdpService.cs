/*
 * Contract for UDP: listen on a port with events for datagrams, status and errors, and send to a
 * host and port, optionally as a broadcast.
 */
using VelveNor.App.Models;

namespace VelveNor.App.Services.Network;

public interface IUdpService
{
    ConnectionStatus Status { get; }

    bool IsListening { get; }

    event EventHandler<UdpDataReceivedEventArgs>? DataReceived;

    event EventHandler<ConnectionStatus>? StatusChanged;

    event EventHandler<string>? ErrorOccurred;

    Task StartListeningAsync(int port);

    Task StopListeningAsync();

    Task SendAsync(string host, int port, byte[] data, bool broadcast);
}
