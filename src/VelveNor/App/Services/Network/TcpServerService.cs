/*
 * Runs a TCP listener on every IPv4 interface and accepts clients in a background loop that gives
 * each one a GUID id and its own read loop. Connected clients live in a concurrent dictionary
 * shared by the accept loop, the read loops and the public methods. RemoveClient is the one exit,
 * and its TryRemove disposes each client and reports it disconnected once. StopAsync stops the
 * listener, which ends the accept loop, then removes every client.
 */
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using VelveNor.App.Models;

namespace VelveNor.App.Services.Network;

public sealed class TcpServerService : ITcpServerService
{
    private readonly ConcurrentDictionary<string, (TcpClient Client, ConnectedClientInfo Info)> _clients = new();
    private TcpListener? _listener;

    public ConnectionStatus Status { get; private set; }

    public bool IsListening => Status == ConnectionStatus.Listening;

    /// <summary>
    /// Returns a new list of the current clients on each read, in no defined order.
    /// </summary>
    public IReadOnlyList<ConnectedClientInfo> Clients => _clients.Values.Select(c => c.Info).ToList();

    public event EventHandler<ConnectedClientInfo>? ClientConnected;

    public event EventHandler<string>? ClientDisconnected;

    public event EventHandler<TcpServerClientEventArgs>? DataReceived;

    public event EventHandler<ConnectionStatus>? StatusChanged;

    public event EventHandler<string>? ErrorOccurred;

    public Task StartAsync(int port)
    {
        // While listening, a second start is ignored, even for another port.
        if (_listener is not null) return Task.CompletedTask;
        var listener = new TcpListener(IPAddress.Any, port);
        try
        {
            // Start throws SocketException when the port is in use, and the status then stays as
            // it was.
            listener.Start();
        }
        catch (SocketException ex)
        {
            ErrorOccurred?.Invoke(this, $"Cannot listen on port {port}: {ex.Message}");
            return Task.CompletedTask;
        }

        _listener = listener;
        SetStatus(ConnectionStatus.Listening);
        _ = AcceptLoopAsync(listener);
        return Task.CompletedTask;
    }

    public Task StopAsync()
    {
        _listener?.Stop();
        _listener = null;
        // Keys returns a snapshot, so removing entries inside the loop is allowed; the read loops
        // that then fail find the id gone and raise no second event.
        foreach (var id in _clients.Keys) RemoveClient(id);
        SetStatus(ConnectionStatus.Disconnected);
        return Task.CompletedTask;
    }

    public async Task SendToClientAsync(string clientId, byte[] data)
    {
        if (!_clients.TryGetValue(clientId, out var entry)) return;
        try
        {
            await entry.Client.GetStream().WriteAsync(data);
        }
        catch (Exception ex)
        {
            // A failed send is only reported; the client stays until its read loop ends.
            ErrorOccurred?.Invoke(this, $"Send to {entry.Info.Display} failed: {ex.Message}");
        }
    }

    public async Task BroadcastAsync(byte[] data)
    {
        // Sends to one client at a time, so a slow client delays the rest.
        foreach (var id in _clients.Keys) await SendToClientAsync(id, data);
    }

    public Task DisconnectClientAsync(string clientId)
    {
        RemoveClient(clientId);
        return Task.CompletedTask;
    }

    private async Task AcceptLoopAsync(TcpListener listener)
    {
        while (true)
        {
            TcpClient client;
            try
            {
                client = await listener.AcceptTcpClientAsync().ConfigureAwait(false);
            }
            catch (Exception)
            {
                return; // the listener was stopped
            }

            var info = new ConnectedClientInfo { Id = Guid.NewGuid().ToString("N"), Display = client.Client.RemoteEndPoint?.ToString() ?? string.Empty };
            // Added before ClientConnected, so handlers already see it in Clients.
            _clients[info.Id] = (client, info);
            ClientConnected?.Invoke(this, info);
            _ = ReadLoopAsync(client, info);
        }
    }

    private async Task ReadLoopAsync(TcpClient client, ConnectedClientInfo info)
    {
        var buffer = new byte[8192];
        try
        {
            int read;
            while ((read = await client.GetStream().ReadAsync(buffer).ConfigureAwait(false)) > 0)
                DataReceived?.Invoke(this, new TcpServerClientEventArgs { ClientId = info.Id, Endpoint = info.Display, Data = buffer[..read] });
        }
        catch (Exception)
        {
            // reset by the peer, or closed here
        }

        // Reached on end of stream or on any read error.
        RemoveClient(info.Id);
    }

    private void RemoveClient(string clientId)
    {
        if (!_clients.TryRemove(clientId, out var entry)) return;
        entry.Client.Dispose();
        ClientDisconnected?.Invoke(this, clientId);
    }

    private void SetStatus(ConnectionStatus status)
    {
        if (Status == status) return;
        Status = status;
        StatusChanged?.Invoke(this, status);
    }
}
