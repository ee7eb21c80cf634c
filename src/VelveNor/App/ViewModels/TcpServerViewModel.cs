/*
 * Backs a TCP server page. It reads the default port, echo flag and encoding from settings, starts
 * and stops the server service on command, and mirrors the service's connected clients into an
 * observable list. Service events can arrive off the UI thread, so each handler routes its updates
 * through the WPF dispatcher before touching bound state. Outgoing text goes through the base
 * class's PrepareOutgoing and is logged with AppendTx after sending. Incoming data is logged with
 * AppendRx and, when echo is on, sent back to the client it came from.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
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

public partial class TcpServerViewModel : CommunicationPageViewModelBase
{
    private readonly ITcpServerService _server;
    private readonly IMessageTemplateService _templates;

    [ObservableProperty]
    private string _listenPort = "5000";

    [ObservableProperty]
    private ConnectionStatus _status;

    [ObservableProperty]
    private string _selectedEncoding = "UTF-8";

    [ObservableProperty]
    private ConnectedClientInfo? _selectedClient;

    [ObservableProperty]
    private bool _serverEcho;

    [ObservableProperty]
    private MessageTemplate? _selectedTemplate;

    [ObservableProperty]
    private int _clientCount;

    public TcpServerViewModel(ITcpServerService server,
        ILogService logService,
        ISettingsService settingsService,
        IExportService exportService,
        IMessageTemplateService templates) : base(logService, settingsService, exportService)
    {
        _server = server;
        _templates = templates;
        ListenPort = settingsService.Current.TcpServer.DefaultListenPort.ToString();
        ServerEcho = settingsService.Current.TcpServer.ServerEchoDefault;
        SelectedEncoding = settingsService.Current.DefaultEncoding;

        Clients = new ObservableCollection<ConnectedClientInfo>();
        _server.ClientConnected += OnClientConnected;
        _server.ClientDisconnected += OnClientDisconnected;
        _server.DataReceived += OnDataReceived;
        _server.StatusChanged += OnStatusChanged;
        _server.ErrorOccurred += OnError;

        // Seeds Status from the service so IsListening is correct before any StatusChanged event
        // arrives.
        Status = _server.Status;
        Templates = _templates.GetAll().ToList();
    }

    protected override string ModuleName => "TCP SERVER";

    public ObservableCollection<ConnectedClientInfo> Clients { get; }

    public IList<MessageTemplate> Templates { get; }

    public IReadOnlyList<string> Encodings => EncodingHelper.SupportedEncodings;

    /// <summary>
    /// Change notification for this property is raised by the partial OnStatusChanged at the end of
    /// the class.
    /// </summary>
    public bool IsListening => Status == ConnectionStatus.Listening;

    [RelayCommand]
    private async Task StartAsync()
    {
        // On an invalid port the error text goes to StatusMessage and the server is not started.
        if (!ValidationHelper.TryParsePort(ListenPort, out var port, out var error))
        {
            StatusMessage = error!;
            return;
        }

        await _server.StartAsync(port);
        // Rebuilds the list from the service's snapshot without the dispatcher, relying on the
        // await resuming on the UI thread that ran the command.
        RefreshClients();
    }

    [RelayCommand]
    private async Task StopAsync()
    {
        await _server.StopAsync();
        // Clear goes through the dispatcher because connect and disconnect handlers also modify
        // this collection there.
        Application.Current.Dispatcher.Invoke(Clients.Clear);
        ClientCount = 0;
    }

    [RelayCommand]
    private async Task SendAsync()
    {
        if (SelectedClient == null)
        {
            StatusMessage = "Select a client first.";
            return;
        }

        await SendToClientAsync(SelectedClient.Id);
    }

    [RelayCommand]
    private async Task BroadcastAsync()
    {
        // On failure a warning dialog shows the error and nothing is sent.
        var (ok, data, error) = PrepareOutgoing(MessageToSend, SelectedEncoding);
        if (!ok)
        {
            MessageBox.Show(error!, "RALNOVAN Lite", MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }

        await _server.BroadcastAsync(data!);
        // The log entry uses "ALL" as the target label instead of a client endpoint.
        AppendTx("ALL", data!, SelectedEncoding);
    }

    [RelayCommand]
    private async Task DisconnectSelectedAsync()
    {
        if (SelectedClient != null)
        {
            // Clients is not edited here; the entry only disappears if the service raises
            // ClientDisconnected.
            await _server.DisconnectClientAsync(SelectedClient.Id);
        }
    }

    [RelayCommand]
    private void ApplyTemplate()
    {
        if (SelectedTemplate == null)
        {
            return;
        }

        MessageToSend = SelectedTemplate.Content;
        // "hex" in any letter case turns HexSend on, and any other format turns it off.
        HexSend = SelectedTemplate.Format.Equals("HEX", StringComparison.OrdinalIgnoreCase);
    }

    private async Task SendToClientAsync(string clientId)
    {
        var (ok, data, error) = PrepareOutgoing(MessageToSend, SelectedEncoding);
        if (!ok)
        {
            MessageBox.Show(error!, "RALNOVAN Lite", MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }

        await _server.SendToClientAsync(clientId, data!);
        // Labels the log entry with the selected client's Display text, falling back to the raw id
        // when nothing is selected.
        var display = SelectedClient?.Display ?? clientId;
        AppendTx(display, data!, SelectedEncoding);
    }

    private void OnClientConnected(object? sender, ConnectedClientInfo info)
    {
        Application.Current.Dispatcher.Invoke(() =>
        {
            Clients.Add(info);
            ClientCount = Clients.Count;
        });
    }

    private void OnClientDisconnected(object? sender, string clientId)
    {
        Application.Current.Dispatcher.Invoke(() =>
        {
            // Matches by Id; an unknown id leaves the list unchanged, but ClientCount is still
            // recomputed.
            var client = Clients.FirstOrDefault(c => c.Id == clientId);
            if (client != null)
            {
                Clients.Remove(client);
            }

            ClientCount = Clients.Count;
        });
    }

    private void OnDataReceived(object? sender, TcpServerClientEventArgs e)
    {
        // Null payloads are dropped. Empty arrays are still logged but never echoed.
        if (e.Data == null)
        {
            return;
        }

        Application.Current.Dispatcher.Invoke(() =>
        {
            AppendRx(e.Endpoint, e.Data, SelectedEncoding);

            if (ServerEcho && e.Data.Length > 0)
            {
                // The echo task is discarded, so the dispatcher callback does not wait for the
                // network write.
                _ = _server.SendToClientAsync(e.ClientId, e.Data);
            }
        });
    }

    private void OnStatusChanged(object? sender, ConnectionStatus status)
    {
        // Handles the service event; the toolkit-generated partial hook with the same name differs
        // by signature.
        Application.Current.Dispatcher.Invoke(() => Status = status);
    }

    private void OnError(object? sender, string message)
    {
        Application.Current.Dispatcher.Invoke(() => StatusMessage = message);
    }

    private void RefreshClients()
    {
        Clients.Clear();
        foreach (var c in _server.Clients)
        {
            Clients.Add(c);
        }

        ClientCount = Clients.Count;
    }

    /// <summary>
    /// Runs after each Status change, so bindings to IsListening refresh along with it.
    /// </summary>
    partial void OnStatusChanged(ConnectionStatus value)
    {
        OnPropertyChanged(nameof(IsListening));
    }
}
