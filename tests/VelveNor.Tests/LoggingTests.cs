using VelveNor.App.Models;
using VelveNor.App.Services.Logging;
using VelveNor.App.Services.Settings;
using Xunit;

namespace VelveNor.Tests;

public class LoggingTests
{
    private readonly string _folder = TempConfig.Use();
    private readonly SettingsService _settings = new();
    private readonly LogService _log;

    public LoggingTests()
    {
        _settings.Load();
        _log = new LogService(_settings);
    }

    [Fact]
    public void Cap_drops_the_oldest_entries()
    {
        _settings.Current.MaxLogLineCount = 3;
        var added = new List<LogEntry>();
        _log.EntryAdded += (_, e) => added.Add(e);
        for (var i = 1; i <= 5; i++) _log.Add("UDP", MessageDirection.Rx, "127.0.0.1:5001", $"m{i}");

        Assert.Equal(["m3", "m4", "m5"], _log.GetEntries().Select(e => e.Content));
        Assert.Equal(3, _log.TodayCount);
        Assert.Equal(5, added.Count);
    }

    [Fact]
    public void File_logging_writes_one_file_a_day_or_one_fixed_file()
    {
        var logs = Path.Combine(_folder, "logs");
        _settings.Current.LogFolderPath = logs;
        _log.Add("SERIAL", MessageDirection.Tx, "COM1", "not written");
        Assert.False(Directory.Exists(logs));

        _settings.Current.Logging.EnableFileLogging = true;
        _log.Add("TCP CLIENT", MessageDirection.Tx, "127.0.0.1:23", "hello");
        var daily = File.ReadAllText(Path.Combine(logs, $"QICLite_{DateTime.Now:yyyyMMdd}.log"));
        Assert.EndsWith("TCP CLIENT Tx 127.0.0.1:23: hello" + Environment.NewLine, daily);

        _settings.Current.Logging.DailyLogFile = false;
        _log.Add("UDP", MessageDirection.Rx, "127.0.0.1:5002", "fixed");
        Assert.Contains("fixed", File.ReadAllText(Path.Combine(logs, "QICLite.log")));
    }

    [Fact]
    public void Export_csv_quotes_fields_and_adds_hex_only_when_set()
    {
        _log.Add("TCP SERVER", MessageDirection.Rx, "127.0.0.1:40000", "a,\"b\"");
        var path = Path.Combine(_folder, "log.csv");

        _log.ExportCsv(path, _log.GetEntries());
        var lines = File.ReadAllLines(path);
        Assert.Equal("Timestamp,Module,Direction,Endpoint,Content", lines[0]);
        Assert.EndsWith(",TCP SERVER,Rx,127.0.0.1:40000,\"a,\"\"b\"\"\"", lines[1]);

        _settings.Current.Logging.IncludeHexRepresentation = true;
        _log.ExportCsv(path, _log.GetEntries());
        lines = File.ReadAllLines(path);
        Assert.Equal("Timestamp,Module,Direction,Endpoint,Content,Hex", lines[0]);
        Assert.EndsWith("\"a,\"\"b\"\"\",61 2C 22 62 22", lines[1]);
    }
}
