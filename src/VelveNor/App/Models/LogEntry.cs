using VelveNor.App.Helpers;

namespace VelveNor.App.Models;

public sealed class LogEntry
{
    public DateTime Timestamp { get; init; }
    public string Module { get; init; } = string.Empty;
    public MessageDirection Direction { get; init; }
    public string Endpoint { get; init; } = string.Empty;
    public string Content { get; init; } = string.Empty;

    public string FormattedLine => $"[{DateTimeHelper.FormatTimestamp(Timestamp)}] {Module} {Direction} {Endpoint}: {Content}";
}
