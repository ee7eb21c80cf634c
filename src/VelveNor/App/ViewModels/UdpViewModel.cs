/*
 * Drives a UDP page. It validates host and port input, leaves listening and sending to
 * IUdpService, and shows received datagrams and status in bound properties. Ports, remote host and
 * encoding are seeded from settings once, in the constructor. Every service event handler marshals
 * onto the WPF dispatcher before touching properties or the log. Outgoing data goes through the
 * base class's PrepareOutgoing and is recorded as Tx after the send.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using VelveNor.App.Helpers;
using VelveNor.App.Models;
using VelveNor.App.Services.Logging;
using VelveNor.App.Services.Network;
using VelveNor.App.Services.Templates;

namespace VelveNor.App.ViewModels;

public partial class UdpViewModel : CommunicationPageViewModelBase
{
    private readonly IUdpService _udp;
    private readonly IMessageTemplateService _templates;

    [ObservableProperty] private string _localPort = "5001";
    [ObservableProperty] private string _remoteHost = "127.0.0.1";
    [ObservableProperty] private string _remotePort = "5002";
    [ObservableProperty] private ConnectionStatus _status;
    [ObservableProperty] private bool _broadcast;
    [ObservableProperty] private string _selectedEncoding = "UTF-8";
    /// <summary>
    /// Starts null; the commands below check it before use.
    /// </summary>
    [ObservableProperty] private MessageTemplate _selectedTemplate;

    public UdpViewModel(IUdpService udp, ILogService logService, Services.Settings.ISettingsService settingsService, Services.Logging.IExportService exportService, IMessageTemplateService templates)
        : base(logService, settingsService, exportService)
    {
        _udp = udp;
        _templates = templates;

        var settings = settingsService.Current.Udp;
        LocalPort = settings.DefaultLocalPort.ToString();
        RemoteHost = settings.DefaultRemoteHost;
        RemotePort = settings.DefaultRemotePort.ToString();
        SelectedEncoding = settingsService.Current.DefaultEncoding;

        _udp.DataReceived += OnDataReceived;
        _udp.StatusChanged += OnStatusChanged;
        _udp.ErrorOccurred += OnError;
        // Seeds Status from the service so that a listener already running before subscription is
        // shown.
        Status = _udp.Status;
        // A one-time snapshot, so later template changes are not reflected here.
        Templates = _templates.GetAll().ToList();
    }

    protected override string ModuleName => "UDP";

    public IList<MessageTemplate> Templates { get; }
    public IReadOnlyList<string> Encodings => EncodingHelper.SupportedEncodings;

    [RelayCommand]
    private async Task StartListenAsync()
    {
        // An invalid local port puts the helper's message in StatusMessage and starts nothing.
        if (!ValidationHelper.TryParsePort(LocalPort, out var localPort, out var portError)) { StatusMessage = portError; return; }
        await _udp.StartListeningAsync(localPort);
    }

    [RelayCommand]
    private async Task StopListenAsync() => await _udp.StopListeningAsync();

    [RelayCommand]
    private async Task SendAsync()
    {
        // The port parser's own error text is discarded in favour of one combined message.
        if (string.IsNullOrWhiteSpace(RemoteHost) || !ValidationHelper.TryParsePort(RemotePort, out var remotePort, out _))
        {
            StatusMessage = "Please enter a remote host and port before sending.";
            return;
        }

        // Uses the typed message if it is non-empty, otherwise the template content. With neither,
        // the empty message passes on. The selected template's line ending applies even to typed
        // text, and "None" is used without a template.
        var prepared = PrepareOutgoing(string.IsNullOrEmpty(MessageToSend) ? SelectedTemplate?.Content ?? MessageToSend : MessageToSend, SelectedEncoding, SelectedTemplate?.LineEnding ?? "None");
        // Preparation errors appear as a modal warning, not in StatusMessage.
        if (!prepared.Success) { System.Windows.MessageBox.Show(prepared.Error, "RALNOVAN Lite", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning); return; }

        await _udp.SendAsync(RemoteHost, remotePort, prepared.Payload, Broadcast);
        var endpoint = $"{RemoteHost}:{remotePort}";
        // Tx is logged only after SendAsync completes; if it throws, nothing is appended.
        AppendTx(endpoint, prepared.Payload, SelectedEncoding);
    }

    [RelayCommand]
    private void ApplyTemplate()
    {
        if (SelectedTemplate is null) return;
        MessageToSend = SelectedTemplate.Content;
        // HexSend turns on only for a Format of "HEX" in any letter case; any other format turns
        // it off.
        HexSend = SelectedTemplate.Format.Equals("HEX", StringComparison.OrdinalIgnoreCase);
    }

    private void OnDataReceived(object sender, UdpDataReceivedEventArgs e)
    {
        // Invoke blocks the service's calling thread until the UI update finishes.
        System.Windows.Application.Current.Dispatcher.Invoke(() =>
        {
            var from = $"{e.SenderIp}:{e.SenderPort}";
            var prefix = $"[{DateTimeHelper.FormatTimestamp(e.Timestamp)}] {from} ";
            // The payload is decoded with the encoding selected when it arrives.
            var value = FormatPayload(e.Data, SelectedEncoding);
            lock (typeof(UdpViewModel)) ReceivedText += prefix + value + Environment.NewLine;
            // Logged as Rx, with the sender endpoint as the peer.
            LogService.Add(ModuleName, MessageDirection.Rx, from, value);
        });
    }

    /// <summary>
    /// Handles the service event. It is distinct from the one-argument partial below, which reacts
    /// to the Status property itself.
    /// </summary>
    private void OnStatusChanged(object sender, ConnectionStatus status)
        => System.Windows.Application.Current.Dispatcher.Invoke(() => Status = status);

    private void OnError(object sender, string message)
        => System.Windows.Application.Current.Dispatcher.Invoke(() => StatusMessage = message);

    public bool IsListening => Status == ConnectionStatus.Listening;
    /// <summary>
    /// Runs on every Status change, so bindings to IsListening refresh with it.
    /// </summary>
    partial void OnStatusChanged(ConnectionStatus value) => OnPropertyChanged(nameof(IsListening));
}
