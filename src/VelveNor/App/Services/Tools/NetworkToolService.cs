/*
 * Runs two probes against a host that ValidationHelper resolves, and each uses only the first
 * resolved address. Neither throws. A resolution failure returns the helper's message, a ping
 * returns reply text, and a port check returns Open, Closed or Error.
 */
using System.Net.NetworkInformation;
using System.Net.Sockets;
using VelveNor.App.Helpers;

namespace VelveNor.App.Services.Tools;

public sealed class NetworkToolService : INetworkToolService
{
    public async Task<string> PingAsync(string host, CancellationToken cancellationToken = default)
    {
        if (!ValidationHelper.TryResolveHost(host, out var addresses, out var error)) return error;
        try
        {
            using Ping ping = new();
            // The ping times out after 3000 ms. WaitAsync lets the caller's token abandon the wait
            // early, and that cancellation is caught below as an error message.
            var reply = await ping.SendPingAsync(addresses[0], 3000).WaitAsync(cancellationToken).ConfigureAwait(false);
            return reply.Status == IPStatus.Success ? $"Reply from {reply.Address}: time={reply.RoundtripTime} ms" : $"Ping failed: {reply.Status}";
        }
        catch (Exception ex)
        {
            return "Ping error: " + ex.Message;
        }
    }

    public async Task<string> CheckPortAsync(string host, int port, int timeoutMs, CancellationToken cancellationToken = default)
    {
        if (!ValidationHelper.TryResolveHost(host, out var addresses, out var error)) return error;
        try
        {
            using TcpClient client = new();
            using var cts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
            // The timeout is at least 500 ms: 200 becomes 500, and 2000 stays 2000. The linked
            // source means either the caller's cancellation or this timeout stops the connect.
            cts.CancelAfter(Math.Max(500, timeoutMs));
            await client.ConnectAsync(addresses[0], port, cts.Token).ConfigureAwait(false);
            return "Open";
        }
        catch (OperationCanceledException)
        {
            // A timeout and a caller cancellation both end here and are both reported as Closed.
            return "Closed";
        }
        catch (SocketException)
        {
            return "Closed";
        }
        catch (Exception)
        {
            // Other failures, such as an out-of-range port rejected by ConnectAsync, report Error.
            return "Error";
        }
    }
}
