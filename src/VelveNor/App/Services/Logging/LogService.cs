/*
 * Keeps an in-memory log of messages capped at MaxLogLineCount, can append each entry to a log
 * file, and exports entries as CSV. Add, TodayCount and GetEntries share one lock, so calls from
 * several threads store and write entries in order. EntryAdded is raised outside the lock, on the
 * thread that called Add.
 */
using System.Globalization;
using System.IO;
using System.Text;
using VelveNor.App.Helpers;
using VelveNor.App.Models;
using VelveNor.App.Services.Settings;

namespace VelveNor.App.Services.Logging;

public sealed class LogService : ILogService
{
    private readonly ISettingsService _settings;
    private readonly List<LogEntry> _entries = new();
    private readonly object _sync = new();

    public LogService(ISettingsService settings)
    {
        _settings = settings;
    }

    public event EventHandler<LogEntry>? EntryAdded;

    public int TodayCount
    {
        get
        {
            lock (_sync) return _entries.Count(e => e.Timestamp.Date == DateTime.Today);
        }
    }

    public void Add(string module, MessageDirection direction, string endpoint, string content)
    {
        var entry = new LogEntry { Timestamp = DateTime.Now, Module = module, Direction = direction, Endpoint = endpoint, Content = content };
        var settings = _settings.Current;
        lock (_sync)
        {
            _entries.Add(entry);
            // Drops the oldest entries: with a cap of 5000 and 5001 entries, RemoveRange(0, 1)
            // removes the first one.
            if (_entries.Count > settings.MaxLogLineCount) _entries.RemoveRange(0, _entries.Count - settings.MaxLogLineCount);
            // Writing inside the lock keeps the file lines in the same order as the list.
            if (settings.Logging.EnableFileLogging) File.AppendAllText(LogFilePath(settings, entry.Timestamp), entry.FormattedLine + Environment.NewLine);
        }

        EntryAdded?.Invoke(this, entry);
    }

    public IReadOnlyList<LogEntry> GetEntries()
    {
        // Returns a copy, so callers can enumerate it while Add runs.
        lock (_sync) return _entries.ToList();
    }

    public void ExportCsv(string path, IEnumerable<LogEntry> entries)
    {
        var includeHex = _settings.Current.Logging.IncludeHexRepresentation;
        // The header line gains a Hex column only when that setting is on, and the rows follow the
        // same rule.
        var csv = new StringBuilder("Timestamp,Module,Direction,Endpoint,Content").AppendLine(includeHex ? ",Hex" : string.Empty);
        foreach (var e in entries)
        {
            string[] fields = [e.Timestamp.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture), e.Module, e.Direction.ToString(), e.Endpoint, e.Content];
            // The hex is taken from the content's UTF-8 bytes: "A," becomes "41 2C".
            if (includeHex) fields = [.. fields, HexHelper.ToHexString(Encoding.UTF8.GetBytes(e.Content), " ")];
            csv.AppendLine(string.Join(',', fields.Select(QuoteCsv)));
        }

        File.WriteAllText(path, csv.ToString());
    }

    /// <summary>
    /// Quotes only fields that contain a comma, quote or line break, doubling inner quotes: a"b
    /// becomes "a""b".
    /// </summary>
    private static string QuoteCsv(string field) =>
        field.IndexOfAny([',', '"', '\r', '\n']) < 0 ? field : "\"" + field.Replace("\"", "\"\"") + "\"";

    private static string LogFilePath(AppSettings settings, DateTime time)
    {
        var folder = string.IsNullOrWhiteSpace(settings.LogFolderPath) ? FilePathHelper.LogsFolder : settings.LogFolderPath;
        Directory.CreateDirectory(folder);
        // A daily file is named by the entry's date in yyyyMMdd form, so entries roll into a new
        // file after midnight.
        return Path.Combine(folder, settings.Logging.DailyLogFile ? $"QICLite_{time:yyyyMMdd}.log" : "QICLite.log");
    }
}
