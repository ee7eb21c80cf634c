/*
 * Contract for the shared message log: add entries, read snapshots, count today's entries, export
 * CSV and watch additions.
 */
using VelveNor.App.Models;

namespace VelveNor.App.Services.Logging;

public interface ILogService
{
    event EventHandler<LogEntry>? EntryAdded;

    int TodayCount { get; }

    void Add(string module, MessageDirection direction, string endpoint, string content);

    IReadOnlyList<LogEntry> GetEntries();

    void ExportCsv(string path, IEnumerable<LogEntry> entries);
}
