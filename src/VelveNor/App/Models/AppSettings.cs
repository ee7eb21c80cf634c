/*
 * Root of the user settings, with defaults that apply until other values are assigned; per-module
 * defaults live in child objects.
 */
namespace VelveNor.App.Models;

public sealed class AppSettings
{
    public string Theme { get; set; } = "Light";
    public string DefaultEncoding { get; set; } = "UTF-8";
    public bool ShowTimestampDefault { get; set; } = true;
    public bool AutoScrollDefault { get; set; } = true;
    /// <summary>
    /// LogService trims its in-memory log to this many entries.
    /// </summary>
    public int MaxLogLineCount { get; set; } = 5000;
    /// <summary>
    /// When empty, LogService writes to the default Logs folder.
    /// </summary>
    public string LogFolderPath { get; set; } = string.Empty;
    public bool ConfirmBeforeExitIfConnected { get; set; } = true;
    public TcpClientSettings TcpClient { get; set; } = new();
    public TcpServerSettings TcpServer { get; set; } = new();
    public UdpSettings Udp { get; set; } = new();
    public SerialSettings Serial { get; set; } = new();
    public LoggingSettings Logging { get; set; } = new();
}
