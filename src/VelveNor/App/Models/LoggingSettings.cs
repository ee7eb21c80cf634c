/*
 * Logging options; CSV as the export default selects the save dialog's second filter entry.
 */
namespace VelveNor.App.Models;

public sealed class LoggingSettings
{
    public bool EnableFileLogging { get; set; }
    public bool DailyLogFile { get; set; } = true;
    public string ExportFormatDefault { get; set; } = "TXT";
    public bool IncludeHexRepresentation { get; set; }
}
