/*
 * Renders sent and received byte chunks as text history for the communication pages, and mirrors
 * each chunk into the shared log service under the page's ModuleName. Payloads are shown either as
 * space-separated hex or decoded with a named encoding. An optional timestamp prefix goes only
 * into the on-screen history, not the log entry. Both history buffers are guarded by one lock so
 * that appends and clears don't interleave. PrepareOutgoing turns user input into bytes before
 * sending, and the save command writes either log entries as CSV or the on-screen histories as
 * plain text.
 */
using System.IO;
using System.Text;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using VelveNor.App.Helpers;
using VelveNor.App.Models;
using VelveNor.App.Services.Logging;
using VelveNor.App.Services.Settings;

namespace VelveNor.App.ViewModels;

// Common features shared by TCP/UDP/Serial communication pages.
public abstract partial class CommunicationPageViewModelBase : ObservableObject
{
    /// <summary>
    /// Each builder accumulates one direction's full history, and the bound string property is
    /// regenerated from it after every change.
    /// </summary>
    private readonly StringBuilder _rxBuilder = new();
    private readonly StringBuilder _txBuilder = new();
    private readonly object _textSync = new();

    protected CommunicationPageViewModelBase(ILogService logService, ISettingsService settingsService, IExportService exportService)
    {
        LogService = logService;
        SettingsService = settingsService;
        ExportService = exportService;
        // The settings defaults replace the field initializers of true, so a page opens with
        // whatever the user configured.
        ShowTimestamp = settingsService.Current.ShowTimestampDefault;
        AutoScroll = settingsService.Current.AutoScrollDefault;
    }

    protected abstract string ModuleName { get; }

    protected ILogService LogService { get; }

    protected ISettingsService SettingsService { get; }

    protected IExportService ExportService { get; }

    [ObservableProperty]
    private string _receivedText = string.Empty;

    [ObservableProperty]
    private string _sentText = string.Empty;

    [ObservableProperty]
    private string _messageToSend = string.Empty;

    [ObservableProperty]
    private bool _hexSend;

    [ObservableProperty]
    private bool _hexDisplay;

    [ObservableProperty]
    private bool _showTimestamp = true;

    [ObservableProperty]
    private bool _autoScroll = true;

    [ObservableProperty]
    private string _statusMessage = string.Empty;

    protected void AppendRx(string endpoint, byte[] data, string encodingName)
    {
        // Treat the whole incoming chunk as one packet: render it and append ONE history line.
        // (Per-character lines are impractical for cyclic/high-frequency real-time data.)
        var content = FormatPayload(data, encodingName);
        // The timestamp is taken when the line is appended, not when the bytes arrived, and it is
        // only added to the display line; the log receives the bare content.
        var line = ShowTimestamp ? $"[{DateTimeHelper.FormatTimestamp(DateTime.Now)}] {content}" : content;
        lock (_textSync)
        {
            _rxBuilder.AppendLine(line);
            // The whole history is republished as a new string on each append, so the bound text
            // always holds every line since the last clear.
            ReceivedText = _rxBuilder.ToString();
        }

        LogService.Add(ModuleName, MessageDirection.Rx, endpoint, content);
    }

    protected void AppendTx(string endpoint, byte[] data, string encodingName)
    {
        var content = FormatPayload(data, encodingName);
        var line = ShowTimestamp ? $"[{DateTimeHelper.FormatTimestamp(DateTime.Now)}] {content}" : content;
        lock (_textSync)
        {
            _txBuilder.AppendLine(line);
            SentText = _txBuilder.ToString();
        }

        LogService.Add(ModuleName, MessageDirection.Tx, endpoint, content);
    }

    /// <summary>
    /// The format is fixed when a chunk is appended, so toggling HexDisplay affects only later
    /// lines; earlier lines keep the form they were stored in.
    /// </summary>
    protected string FormatPayload(byte[] data, string encodingName)
    {
        return HexDisplay ? HexHelper.ToHexString(data, " ") : EncodingHelper.GetEncoding(encodingName).GetString(data);
    }

    protected (bool Success, byte[] Payload, string Error) PrepareOutgoing(string text, string encodingName, string lineEnding = "None")
    {
        // In hex mode the encoding and line ending are ignored, and a parse failure returns an
        // empty payload with the helper's error text.
        if (HexSend)
        {
            return HexHelper.TryParse(text, out var bytes, out var error) ? (true, bytes, string.Empty) : (false, Array.Empty<byte>(), error);
        }

        // The line ending is appended before encoding, so it is encoded with the same encoding as
        // the message text.
        var withEnding = EncodingHelper.ApplyLineEnding(text, lineEnding);
        var encoding = EncodingHelper.GetEncoding(encodingName);
        return (true, encoding.GetBytes(withEnding), string.Empty);
    }

    [RelayCommand]
    private void ClearRx()
    {
        lock (_textSync)
        {
            _rxBuilder.Clear();
            ReceivedText = string.Empty;
        }
    }

    [RelayCommand]
    private void ClearTx()
    {
        lock (_textSync)
        {
            _txBuilder.Clear();
            SentText = string.Empty;
        }
    }

    [RelayCommand]
    private void ClearAll()
    {
        // Each clear takes the lock on its own, so an append may land between the two clears.
        ClearRx();
        ClearTx();
    }

    [RelayCommand]
    private void SaveLog()
    {
        // Spaces become hyphens, so a module named "TCP Client" suggests "TCP-Client-log.txt".
        var file = ModuleName.Replace(' ', '-') + "-log.txt";
        SaveLogsToFile(file);
    }

    protected void SaveLogsToFile(string suggestedName)
    {
        // A cancelled dialog returns false and nothing is written.
        if (!ExportService.TrySaveFileDialog(suggestedName, "Text files (*.txt)|*.txt|CSV files (*.csv)|*.csv", out var filePath))
        {
            return;
        }

        // Entries are matched to this page by module name, ignoring case.
        var entries = LogService.GetEntries().Where(e => e.Module.Equals(ModuleName, StringComparison.OrdinalIgnoreCase)).ToList();
        if (filePath.EndsWith(".csv", StringComparison.OrdinalIgnoreCase))
        {
            LogService.ExportCsv(filePath, entries);
        }
        else
        {
            // The plain-text export writes the visible receive and send histories split by a "---
            // TX ---" marker, including any timestamps they carry.
            var text = ReceivedText + Environment.NewLine + "--- TX ---" + Environment.NewLine + SentText;
            File.WriteAllText(filePath, text);
        }
    }
}
