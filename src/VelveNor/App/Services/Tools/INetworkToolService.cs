/*
 * Contract for ping and port checks that return their outcome as text and accept cancellation.
 */
namespace VelveNor.App.Services.Tools;

public interface INetworkToolService
{
    Task<string> PingAsync(string host, CancellationToken cancellationToken = default);

    Task<string> CheckPortAsync(string host, int port, int timeoutMs, CancellationToken cancellationToken = default);
}
