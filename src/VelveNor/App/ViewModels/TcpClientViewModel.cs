/*
 * Drives a TCP client page: user-entered host, port and timeout become connect calls on an
 * injected client service, outgoing text or hex is prepared and sent, and received bytes and
 * status updates are shown in the shared log. The constructor seeds fields from settings and
 * subscribes to the service's data, status and error events. Each handler hops onto the UI
 * dispatcher before touching bound properties. A Disconnected status with auto reconnect on starts
 * a 2 s delayed retry that calls ConnectAsync again.
 */
using System.Net.NetworkInformation;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using VelveNor.App.Helpers;
using VelveNor.App.Models;
using VelveNor.App.Services.Logging;
using VelveNor.App.Services.Network;
using VelveNor.App.Services.Settings;
using VelveNor.App.Services.Templates;

namespace VelveNor.App.ViewModels;

/// <summary>
/// TCP Client: connect tới server, send/receive với hỗ trợ HEX/TEXT,
/// auto reconnect, template quick send và ping.
/// </summary>
public partial class TcpClientViewModel : CommunicationPageViewModelBase
{
    private readonly ITcpClientService _client;
    private readonly IMessageTemplateService _templates;
    /// <summary>
    /// Holds the pending reconnect delay. It is replaced on each retry and cancelled by
    /// DisconnectAsync, so at most the latest queued retry can still fire.
    /// </summary>
    private CancellationTokenSource? _reconnectCts;

    [ObservableProperty]
    private string _host = "127.0.0.1";

    [ObservableProperty]
    private string _port = "23";

    [ObservableProperty]
    private string _timeoutMs = "5000";

    [ObservableProperty]
    private ConnectionStatus _status;

    [ObservableProperty]
    private bool _autoReconnect;

    [ObservableProperty]
    private MessageTemplate? _selectedTemplate;

    [ObservableProperty]
    private string _selectedEncoding = "UTF-8";

    [ObservableProperty]
    private string _selectedLineEnding = "None";

    public TcpClientViewModel(
        ITcpClientService client,
        ILogService logService,
        ISettingsService settingsService,
        IExportService exportService,
        IMessageTemplateService templates)
        : base(logService, settingsService, exportService)
    {
        _client = client;
        _templates = templates;

        // Port and timeout are kept as strings so the user can type freely; they are only
        // validated when ConnectAsync runs.
        var settings = settingsService.Current;
        Host = settings.TcpClient.DefaultHost;
        Port = settings.TcpClient.DefaultPort.ToString();
        TimeoutMs = settings.TcpClient.DefaultTimeout.ToString();
        AutoReconnect = settings.TcpClient.AutoReconnectDefault;
        SelectedEncoding = settings.DefaultEncoding;

        // All three handlers go through Application.Current.Dispatcher.Invoke, because they update
        // bound properties and the log.
        _client.DataReceived += OnDataReceived;
        _client.StatusChanged += OnStatusChanged;
        _client.ErrorOccurred += OnError;
        // Copies the service's current status so the page shows a connection that already existed
        // before this view model was created.
        Status = _client.Status;

        // A one-time snapshot; templates added to the service later do not appear here.
        Templates = _templates.GetAll().ToList();
    }

    protected override string ModuleName => "TCP CLIENT";

    public IReadOnlyList<string> Encodings => EncodingHelper.SupportedEncodings;

    public IReadOnlyList<string> LineEndings =>
        ["None", "CR", "LF", "CRLF"];

    public IList<MessageTemplate> Templates { get; }

    /// <summary>
    /// Requires both the view-model status and the service flag; the partial OnStatusChanged at the
    /// end raises its change notification.
    /// </summary>
    public bool IsConnected => Status == ConnectionStatus.Connected && _client.IsConnected;

    /// <summary>Connect tới server.</summary>
    [RelayCommand]
    private async Task ConnectAsync()
    {
        // On invalid port text the client is not touched and the validator's message is shown.
        if (!ValidationHelper.TryParsePort(Port, out var port, out var error))
        {
            StatusMessage = error!;
            return;
        }

        // Non-numeric text falls back to 5000 ms, e.g. "abc" gives 5000; any parsable number, even
        // a negative one, is passed through unchanged.
        if (!int.TryParse(TimeoutMs, out var timeout))
        {
            timeout = 5000;
        }

        await _client.ConnectAsync(Host, port, timeout);
    }

    /// <summary>Disconnect socket hiện tại.</summary>
    [RelayCommand]
    private async Task DisconnectAsync()
    {
        await _client.DisconnectAsync();
        _reconnectCts?.Cancel();
    }

    /// <summary>Ping target host với timeout 3s, kết quả ghi vào StatusMessage.</summary>
    [RelayCommand]
    private async Task PingAsync()
    {
        if (!ValidationHelper.TryResolveHost(Host, out var addresses, out var error))
        {
            StatusMessage = error!;
            return;
        }

        try
        {
            using var ping = new Ping();
            // Only the first resolved address is pinged, with a 3000 ms timeout; a non-Success
            // reply is reported rather than thrown.
            var reply = await ping.SendPingAsync(addresses[0], 3000);
            var result = reply.Status == IPStatus.Success
                ? $"Ping OK — {reply.RoundtripTime} ms"
                : $"Ping failed: {reply.Status}";
            StatusMessage = result;
            LogService.Add(ModuleName, MessageDirection.Info, _client.Endpoint, result);
        }
        catch (Exception ex)
        {
            StatusMessage = ex.Message;
        }
    }

    /// <summary>Send message hiện tại/template đang chọn sang server.</summary>
    [RelayCommand]
    private async Task SendAsync()
    {
        if (!_client.IsConnected)
        {
            StatusMessage = "Not connected.";
            return;
        }

        // Typed text wins; an empty box falls back to the selected template's content, else stays
        // empty. E.g. box "" with template content "01 02" sends "01 02".
        var content = string.IsNullOrEmpty(MessageToSend) ? SelectedTemplate?.Content ?? MessageToSend : MessageToSend;
        // While a template is selected, its line ending overrides the picker, even for typed text,
        // unless the template's value is null.
        var lineEnding = SelectedTemplate?.LineEnding ?? SelectedLineEnding;
        var hexMode = (SelectedTemplate?.Format.Equals("HEX", StringComparison.OrdinalIgnoreCase) ?? false)
            || HexSend;

        // PrepareOutgoing reads the base HexSend flag, so it is set for this call and then
        // restored, keeping the user's toggle as it was.
        var originalHex = HexSend;
        HexSend = hexMode;
        var (ok, payload, error) = PrepareOutgoing(content, SelectedEncoding, lineEnding);
        HexSend = originalHex;

        // Nothing is sent; the error appears both in the status bar and in a modal warning.
        if (!ok)
        {
            StatusMessage = error!;
            MessageBox.Show(error, "RALNOVAN Lite", MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }

        await _client.SendAsync(payload!);
        // The TX entry is logged only after the send has completed, using the prepared bytes
        // rather than the raw text.
        AppendTx(_client.Endpoint, payload!, SelectedEncoding);
    }

    /// <summary>Load template đã chọn vào message + HEX + lineEnding hiện tại.</summary>
    [RelayCommand]
    private void ApplyTemplate()
    {
        if (SelectedTemplate is null)
        {
            return;
        }

        // Copies the template into the editable fields. SendAsync still applies the template's
        // line ending while it stays selected.
        MessageToSend = SelectedTemplate.Content;
        HexSend = SelectedTemplate.Format.Equals("HEX", StringComparison.OrdinalIgnoreCase);
        SelectedLineEnding = SelectedTemplate.LineEnding;
    }

    /// <summary>Marshal data về UI thread và append RX vào log window.</summary>
    private void OnDataReceived(object? sender, byte[] data)
    {
        // Invoke blocks the event's caller until the RX entry is appended, decoded with the
        // encoding selected at that moment.
        Application.Current.Dispatcher.Invoke(() => AppendRx(_client.Endpoint, data, SelectedEncoding));
    }

    /// <summary>Cập nhật Status trên UI thread; trigger reconnect khi Disconnected nếu AutoReconnect bật.</summary>
    private void OnStatusChanged(object? sender, ConnectionStatus status)
    {
        Application.Current.Dispatcher.Invoke(() =>
        {
            Status = status;
            switch (status)
            {
                case ConnectionStatus.Connected:
                    StatusMessage = string.Empty;
                    LogService.Add(ModuleName, MessageDirection.Info, _client.Endpoint, "Connected.");
                    break;

                case ConnectionStatus.Disconnected:
                    StatusMessage = string.Empty;
                    // Skips the log line when there is no endpoint, as in an initial Disconnected
                    // with no prior connection.
                    if (!string.IsNullOrEmpty(_client.Endpoint))
                    {
                        LogService.Add(ModuleName, MessageDirection.Info, _client.Endpoint, "Disconnected.");
                    }

                    break;

                case ConnectionStatus.Connecting:
                    StatusMessage = "Connecting...";
                    break;
            }

            if (AutoReconnect && status == ConnectionStatus.Disconnected)
            {
                // Fire-and-forget, so exceptions from the retry, including the delay's
                // cancellation, are not observed here.
                _ = TryReconnectAsync();
            }
        });
    }

    /// <summary>
    /// Marshal error về UI; transient read errors "Connection closed" khi đang Connected
    /// được bỏ qua.
    /// </summary>
    private void OnError(object? sender, string message)
    {
        Application.Current.Dispatcher.Invoke(() =>
        {
            // Checks the service's status, not the view model's, to suppress "closed/lost" read
            // errors while still connected.
            if (_client.Status == ConnectionStatus.Connected && IsTransientReadError(message))
            {
                return;
            }

            StatusMessage = message;
            LogService.Add(ModuleName, MessageDirection.Error, _client.Endpoint, message);
        });
    }

    /// <summary>Recognize các lỗi thường gặp khi socket bị close ngoài ý muốn.</summary>
    private static bool IsTransientReadError(string message) =>
        message.Contains("Connection closed", StringComparison.OrdinalIgnoreCase) ||
        message.Contains("Connection lost", StringComparison.OrdinalIgnoreCase);

    /// <summary>Đợi 2s rồi reconnect lại với CancellationTokenSource đơn lẻ.</summary>
    private async Task TryReconnectAsync()
    {
        // Cancels any earlier pending delay, so overlapping Disconnected events leave only one
        // retry. A cancelled Task.Delay throws OperationCanceledException and ends that attempt.
        _reconnectCts?.Cancel();
        _reconnectCts = new CancellationTokenSource();
        await Task.Delay(2000, _reconnectCts.Token);

        // Re-checks after the wait because the user may have turned auto reconnect off or
        // connected manually. If the failed attempt reports Disconnected, another retry is
        // scheduled, giving roughly one attempt every 2 s.
        if (AutoReconnect && !_client.IsConnected)
        {
            await ConnectAsync();
        }
    }

    /// <summary>Notify dependent property khi Status đổi.</summary>
    partial void OnStatusChanged(ConnectionStatus value) => OnPropertyChanged(nameof(IsConnected));
}
