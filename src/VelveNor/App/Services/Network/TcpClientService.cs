/*
 * Manages a single outgoing TCP connection. ConnectAsync moves the status from Disconnected
 * through Connecting to Connected, then starts a background read loop that raises DataReceived on
 * thread-pool threads. Both a local DisconnectAsync and the end of the read loop tear down through
 * Close, which lets only the first caller dispose the client and report Disconnected.
 */
using System.Net.Sockets;
using VelveNor.App.Models;

namespace VelveNor.App.Services.Network;

public sealed class TcpClientService : ITcpClientService
{
    private TcpClient? _client;

    public ConnectionStatus Status { get; private set; }

    public bool IsConnected => Status == ConnectionStatus.Connected;

    public string Endpoint { get; private set; } = string.Empty;

    public event EventHandler<byte[]>? DataReceived;

    public event EventHandler<ConnectionStatus>? StatusChanged;

    public event EventHandler<string>? ErrorOccurred;

    public async Task ConnectAsync(string host, int port, int timeoutMs)
    {
        // A call made while connecting or connected is ignored without any event.
        if (Status != ConnectionStatus.Disconnected) return;
        Endpoint = $"{host}:{port}";
        SetStatus(ConnectionStatus.Connecting);
        var client = new TcpClient();
        try
        {
            // Cancelling after timeoutMs turns a slow connect into an OperationCanceledException,
            // which is reported below as a timeout.
            using var cts = new CancellationTokenSource(timeoutMs);
            await client.ConnectAsync(host, port, cts.Token);
        }
        catch (Exception ex)
        {
            client.Dispose();
            ErrorOccurred?.Invoke(this, ex is OperationCanceledException ? $"Connection to {Endpoint} timed out." : $"Cannot connect to {Endpoint}: {ex.Message}");
            SetStatus(ConnectionStatus.Disconnected);
            return;
        }

        // Stored before the Connected event, so handlers can send right away.
        _client = client;
        SetStatus(ConnectionStatus.Connected);
        _ = ReadLoopAsync(client);
    }

    public Task DisconnectAsync()
    {
        Close(_client);
        return Task.CompletedTask;
    }

    public async Task SendAsync(byte[] data)
    {
        try
        {
            // With no connection, the data is dropped silently.
            if (_client is { } client) await client.GetStream().WriteAsync(data);
        }
        catch (Exception ex)
        {
            ErrorOccurred?.Invoke(this, "Send failed: " + ex.Message);
        }
    }

    private async Task ReadLoopAsync(TcpClient client)
    {
        var buffer = new byte[8192];
        string message;
        try
        {
            int read;
            // A read of 0 means the peer closed; each chunk is copied with buffer[..read] because
            // the buffer is reused.
            while ((read = await client.GetStream().ReadAsync(buffer).ConfigureAwait(false)) > 0)
                DataReceived?.Invoke(this, buffer[..read]);
            message = "Connection closed by remote host.";
        }
        catch (Exception ex)
        {
            message = "Connection lost: " + ex.Message;
        }

        // A local disconnect has already cleared _client: nothing to report.
        if (_client != client) return;
        ErrorOccurred?.Invoke(this, message);
        Close(client);
    }

    private void Close(TcpClient? client)
    {
        // Only the caller that swaps _client from this client to null goes on, so a disconnect
        // racing the read loop disposes once and raises one status event.
        if (client is null || Interlocked.CompareExchange(ref _client, null, client) != client) return;
        client.Dispose();
        SetStatus(ConnectionStatus.Disconnected);
    }

    private void SetStatus(ConnectionStatus status)
    {
        if (Status == status) return;
        Status = status;
        StatusChanged?.Invoke(this, status);
    }
}
