/*
 * Identifies a client accepted by the TCP server: a generated Id plus a display string.
 */
namespace VelveNor.App.Models;

public sealed class ConnectedClientInfo
{
    public string Id { get; init; } = string.Empty;
    public string Display { get; init; } = string.Empty;
}
