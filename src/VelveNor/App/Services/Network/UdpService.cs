/*
 * Listens for UDP datagrams on one port, sends datagrams, and raises one event per datagram
 * received. The _listener field also marks which receive loop is live: StopListeningAsync disposes
 * and clears it, and a loop whose socket is no longer current stops instead of reporting.
 */
using System.Net.Sockets;
using VelveNor.App.Models;

namespace VelveNor.App.Services.Network;

public sealed class UdpService : IUdpService
{
    private UdpClient? _listener;

    public ConnectionStatus Status { get; private set; }

    public bool IsListening => Status == ConnectionStatus.Listening;

    public event EventHandler<UdpDataReceivedEventArgs>? DataReceived;

    public event EventHandler<ConnectionStatus>? StatusChanged;

    public event EventHandler<string>? ErrorOccurred;

    public Task StartListeningAsync(int port)
    {
        // A second start while listening is ignored.
        if (_listener is not null) return Task.CompletedTask;
        try
        {
            // Binding fails with SocketException, for example when the port is already in use.
            _listener = new UdpClient(port);
        }
        catch (SocketException ex)
        {
            ErrorOccurred?.Invoke(this, $"Cannot listen on UDP port {port}: {ex.Message}");
            return Task.CompletedTask;
        }

        SetStatus(ConnectionStatus.Listening);
        _ = ReceiveLoopAsync(_listener);
        return Task.CompletedTask;
    }

    public Task StopListeningAsync()
    {
        // Disposing makes the pending ReceiveAsync throw, which ends the loop.
        _listener?.Dispose();
        _listener = null;
        SetStatus(ConnectionStatus.Disconnected);
        return Task.CompletedTask;
    }

    public async Task SendAsync(string host, int port, byte[] data, bool broadcast)
    {
        // While listening, send from the listening socket so the peer can answer to it.
        using var own = _listener is null ? new UdpClient() : null;
        // This is either the listening socket or a temporary one that the using disposes when the
        // method ends.
        var client = _listener ?? own!;
        try
        {
            // Set on every send, so it also changes the shared listening socket.
            client.EnableBroadcast = broadcast;
            await client.SendAsync(data, data.Length, host, port);
        }
        catch (Exception ex)
        {
            ErrorOccurred?.Invoke(this, $"Send to {host}:{port} failed: {ex.Message}");
        }
    }

    private async Task ReceiveLoopAsync(UdpClient listener)
    {
        // Ends once a stop, or a stop followed by a new start, has replaced this socket.
        while (_listener == listener)
        {
            try
            {
                var result = await listener.ReceiveAsync().ConfigureAwait(false);
                // Each datagram arrives whole in result.Buffer and becomes one event stamped with
                // local time.
                DataReceived?.Invoke(this, new UdpDataReceivedEventArgs
                {
                    SenderIp = result.RemoteEndPoint.Address.ToString(),
                    SenderPort = result.RemoteEndPoint.Port,
                    Timestamp = DateTime.Now,
                    Data = result.Buffer
                });
            }
            catch (Exception ex) when (_listener == listener)
            {
                // Errors while this socket is still current are reported, and receiving continues.
                ErrorOccurred?.Invoke(this, "Receive failed: " + ex.Message);
            }
            catch (Exception)
            {
                return; // stopped
            }
        }
    }

    private void SetStatus(ConnectionStatus status)
    {
        if (Status == status) return;
        Status = status;
        StatusChanged?.Invoke(this, status);
    }
}
