/*
 * Runs a serial-port page: it seeds its line settings from stored defaults, lists the ports the
 * serial service reports, and opens, closes and sends through that service. Outgoing text goes
 * through the base class's PrepareOutgoing and is logged with AppendTx only after the service has
 * taken the payload. The service's data, status and error events are each handled through the
 * application dispatcher's Invoke, so bound properties and message boxes change on the UI thread.
 * Status is the shared state from which IsOpen is computed.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using VelveNor.App.Helpers;
using VelveNor.App.Models;
using VelveNor.App.Services.Logging;
using VelveNor.App.Services.Serial;
using VelveNor.App.Services.Settings;
using VelveNor.App.Services.Templates;
using System.Windows;

namespace VelveNor.App.ViewModels;

public partial class SerialPortViewModel : CommunicationPageViewModelBase
{
    private readonly ISerialPortService _serial;
    private readonly IMessageTemplateService _templates;

    public SerialPortViewModel(ISerialPortService serial, ILogService logService, ISettingsService settingsService, IExportService exportService, IMessageTemplateService templates) : base(logService, settingsService, exportService)
    {
        _serial = serial;
        _templates = templates;
        // These stored defaults overwrite the field initializers below; baud rate and data bits
        // are kept as strings to match the selectable lists.
        var settings = settingsService.Current.Serial;
        SelectedBaudRate = settings.DefaultBaudRate.ToString();
        SelectedDataBits = settings.DefaultDataBits.ToString();
        SelectedStopBits = settings.DefaultStopBits;
        SelectedParity = settings.DefaultParity;
        SelectedHandshake = settings.DefaultHandshake;
        SelectedEncoding = settingsService.Current.DefaultEncoding;
        AvailablePorts = new ObservableCollection<string>(_serial.GetAvailablePorts());
        _serial.DataReceived += OnDataReceived;
        _serial.StatusChanged += OnStatusChanged;
        _serial.ErrorOccurred += OnError;
        // Status is read directly here so the page starts in step with the service even before any
        // StatusChanged event is raised.
        Status = _serial.Status;
        Templates = _templates.GetAll().ToList();
        RefreshPorts();
    }

    protected override string ModuleName => "SERIAL";

    public ObservableCollection<string> AvailablePorts { get; }

    [ObservableProperty] private ConnectionStatus _status;
    [ObservableProperty] private string? _selectedPort;
    [ObservableProperty] private string _selectedBaudRate = "9600";
    [ObservableProperty] private string _customBaudRate = "9600";
    [ObservableProperty] private string _selectedDataBits = "8";
    [ObservableProperty] private string _selectedStopBits = "One";
    [ObservableProperty] private string _selectedParity = "None";
    [ObservableProperty] private string _selectedHandshake = "None";
    [ObservableProperty] private string _selectedEncoding = "UTF-8";
    [ObservableProperty] private MessageTemplate? _selectedTemplate;
    public IList<MessageTemplate> Templates { get; }
    public IReadOnlyList<string> Encodings => EncodingHelper.SupportedEncodings;
    public IReadOnlyList<string> BaudRates => new[] { "9600", "19200", "38400", "57600", "115200", "Custom" };
    public IReadOnlyList<string> DataBitsList => new[] { "7", "8" };
    public IReadOnlyList<string> StopBitsList => new[] { "One", "Two", "OnePointFive" };
    public IReadOnlyList<string> ParityList => new[] { "None", "Odd", "Even", "Mark", "Space" };
    public IReadOnlyList<string> HandshakeList => new[] { "None", "XOnXOff", "RequestToSend", "RequestToSendXOnXOff" };
    public bool IsOpen => Status == ConnectionStatus.Connected;
    /// <summary>
    /// Generated hook for the Status property, separate from the event handler overload of the same
    /// name; it raises a change for IsOpen, which has no backing field and would otherwise not
    /// refresh in bindings.
    /// </summary>
    partial void OnStatusChanged(ConnectionStatus value) => OnPropertyChanged(nameof(IsOpen));

    [RelayCommand]
    private void RefreshPorts()
    {
        AvailablePorts.Clear();
        foreach (var port in _serial.GetAvailablePorts()) AvailablePorts.Add(port);
        // Only a null selection is replaced, so a chosen port stays selected even if it is no
        // longer listed; with COM3 and COM5 found and nothing selected, COM3 is picked.
        if (AvailablePorts.Count > 0 && SelectedPort is null) SelectedPort = AvailablePorts[0];
    }

    [RelayCommand]
    private void OpenPort()
    {
        if (string.IsNullOrWhiteSpace(SelectedPort)) { StatusMessage = "Select a COM port."; return; }
        // With "Custom" selected the free-text value is used: "250000" parses to 250000, while
        // "abc" fails the parse below and nothing is opened.
        var baud = SelectedBaudRate == "Custom" ? CustomBaudRate : SelectedBaudRate;
        if (!int.TryParse(baud, out var parsedBaud) || !int.TryParse(SelectedDataBits, out var dataBits)) { StatusMessage = "Invalid serial settings."; return; }
        // Stop bits, parity and handshake are passed on as the selected strings without checks
        // here.
        _serial.Open(SelectedPort, parsedBaud, dataBits, SelectedStopBits, SelectedParity, SelectedHandshake);
    }

    [RelayCommand]
    private void ClosePort() => _serial.Close();

    [RelayCommand]
    private void Send()
    {
        if (!_serial.IsOpen) { StatusMessage = "Serial port is not open."; return; }
        // An empty message falls back to the selected template's content; without a template it
        // stays as entered. The template's line ending is used, or "None" when no template is
        // selected.
        var prepared = PrepareOutgoing(string.IsNullOrEmpty(MessageToSend) ? SelectedTemplate?.Content ?? MessageToSend : MessageToSend, SelectedEncoding, SelectedTemplate?.LineEnding ?? "None");
        if (!prepared.Success) { MessageBox.Show(prepared.Error, "QIC Lite", MessageBoxButton.OK, MessageBoxImage.Warning); return; }
        _serial.Send(prepared.Payload);
        // Logging comes after Send, so the payload is recorded only if Send returns without
        // throwing.
        AppendTx(_serial.PortName, prepared.Payload, SelectedEncoding);
    }
    [RelayCommand]
    private void ApplyTemplate()
    {
        if (SelectedTemplate is null) return;
        MessageToSend = SelectedTemplate.Content;
        // The format check ignores case, so "hex" also turns hex mode on; any other format turns
        // it off.
        HexSend = SelectedTemplate.Format.Equals("HEX", StringComparison.OrdinalIgnoreCase);
    }

    private void OnDataReceived(object? sender, byte[] data)
        => System.Windows.Application.Current.Dispatcher.Invoke(() => AppendRx(_serial.PortName, data, SelectedEncoding));

    private void OnStatusChanged(object? sender, ConnectionStatus status)
        => System.Windows.Application.Current.Dispatcher.Invoke(() => Status = status);

    private void OnError(object? sender, string message)
        => System.Windows.Application.Current.Dispatcher.Invoke(() => { StatusMessage = message; MessageBox.Show(message, "QIC Lite", MessageBoxButton.OK, MessageBoxImage.Warning); });
}
