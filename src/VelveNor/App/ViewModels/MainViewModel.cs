/*
 * Shell view model that shows the navigation service's current page and title, and rolls up the
 * state of the TCP client, TCP server, UDP and serial services into status properties, a
 * connection count and a status line. The constructor subscribes to navigation changes before
 * opening "Dashboard", so the first page also raises notifications and refreshes status. Status is
 * not pushed by the services; RefreshStatus reads them on each navigation change or when called
 * from outside. The exit check combines a user setting with the same service flags.
 */
using CommunityToolkit.Mvvm.Input;
using VelveNor.App.Models;
using VelveNor.App.Services.Navigation;
using VelveNor.App.Services.Network;
using VelveNor.App.Services.Serial;
using VelveNor.App.Services.Settings;
using CommunityToolkit.Mvvm.ComponentModel;

namespace VelveNor.App.ViewModels;

public partial class MainViewModel : ObservableObject
{
    private readonly INavigationService _navigation;
    private readonly ITcpClientService _tcpClient;
    private readonly ITcpServerService _tcpServer;
    private readonly IUdpService _udp;
    private readonly ISerialPortService _serial;
    private readonly ISettingsService _settings;

    [ObservableProperty] private string _globalStatus = "Ready";
    [ObservableProperty] private int _activeConnectionCount;
    [ObservableProperty] private ConnectionStatus _tcpClientStatus;
    [ObservableProperty] private ConnectionStatus _tcpServerStatus;
    [ObservableProperty] private ConnectionStatus _udpStatus;
    [ObservableProperty] private ConnectionStatus _serialStatus;

    public MainViewModel(INavigationService navigation, ITcpClientService tcpClient, ITcpServerService tcpServer, IUdpService udp, ISerialPortService serial, ISettingsService settings)
    {
        _navigation = navigation;
        _tcpClient = tcpClient;
        _tcpServer = tcpServer;
        _udp = udp;
        _serial = serial;
        _settings = settings;
        // The handler is attached before the first Navigate call so that opening the Dashboard
        // also refreshes the bindings and the status.
        _navigation.CurrentViewModelChanged += (_, _) => { OnPropertyChanged(nameof(CurrentViewModel)); OnPropertyChanged(nameof(CurrentTitle)); RefreshStatus(); };
        _navigation.Navigate("Dashboard");
    }

    public object? CurrentViewModel => _navigation.CurrentViewModel;
    public string CurrentTitle => _navigation.CurrentTitle;
    public string AppVersion => "1.0.0";

    [RelayCommand]
    private void Navigate(string key)
    {
        _navigation.Navigate(key);
        // Raising the notifications here as well updates the bindings even if the service does not
        // fire its change event.
        OnPropertyChanged(nameof(CurrentViewModel));
        OnPropertyChanged(nameof(CurrentTitle));
    }

    public void RefreshStatus()
    {
        TcpClientStatus = _tcpClient.Status;
        TcpServerStatus = _tcpServer.Status;
        UdpStatus = _udp.Status;
        SerialStatus = _serial.Status;
        // The server adds its client count, not one for itself. For example, with the client
        // connected, the server listening with 3 clients, UDP idle and serial open, the count is
        // 1+3+0+1 = 5.
        ActiveConnectionCount = (_tcpClient.IsConnected ? 1 : 0) + (_tcpServer.IsListening ? _tcpServer.Clients.Count : 0) + (_udp.IsListening ? 1 : 0) + (_serial.IsOpen ? 1 : 0);
        // With 5 the text reads "5 active connection(s)"; with 0 it falls back to "Ready".
        GlobalStatus = ActiveConnectionCount > 0 ? $"{ActiveConnectionCount} active connection(s)" : "Ready";
    }

    /// <summary>
    /// This differs from ActiveConnectionCount: a listening server with no clients counts as active
    /// here but adds 0 to the count.
    /// </summary>
    public bool HasActiveConnections() => _tcpClient.IsConnected || _tcpServer.IsListening || _udp.IsListening || _serial.IsOpen;

    /// <summary>
    /// Confirmation is needed only when the setting is on and at least one service is active.
    /// </summary>
    public bool ShouldConfirmExit() => _settings.Current.ConfirmBeforeExitIfConnected && HasActiveConnections();
}
