/*
 * Keeps a dashboard snapshot of the TCP client, TCP server, UDP and serial services, plus a short
 * recent-activity feed from the log service. Every status, client and log event is marshalled onto
 * the WPF dispatcher and triggers a full re-read of all service states, so the properties never
 * depend on event arguments. Log entries are also pushed into RecentActivity newest-first. The
 * Open command forwards a page key to the navigation service.
 */
using System.Collections.ObjectModel;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using VelveNor.App.Models;
using VelveNor.App.Services.Logging;
using VelveNor.App.Services.Navigation;
using VelveNor.App.Services.Network;
using VelveNor.App.Services.Serial;

namespace VelveNor.App.ViewModels;

// Dashboard page - aggregated module status + recent activity preview.
public partial class DashboardViewModel : ObservableObject
{
    private readonly INavigationService _navigation;
    private readonly ITcpClientService _tcpClient;
    private readonly ITcpServerService _tcpServer;
    private readonly IUdpService _udp;
    private readonly ISerialPortService _serial;
    private readonly ILogService _log;

    [ObservableProperty]
    private int _activeConnections;

    [ObservableProperty]
    private ConnectionStatus _tcpClientStatus;

    [ObservableProperty]
    private ConnectionStatus _tcpServerStatus;

    [ObservableProperty]
    private ConnectionStatus _udpStatus;

    [ObservableProperty]
    private ConnectionStatus _serialStatus;

    [ObservableProperty]
    private int _todayLogCount;

    [ObservableProperty]
    private int _tcpServerClientCount;

    public ObservableCollection<string> RecentActivity { get; } = new();

    public DashboardViewModel(INavigationService navigation, ITcpClientService tcpClient, ITcpServerService tcpServer, IUdpService udp, ISerialPortService serial, ILogService log)
    {
        _navigation = navigation;
        _tcpClient = tcpClient;
        _tcpServer = tcpServer;
        _udp = udp;
        _serial = serial;
        _log = log;

        // Dispatcher.Invoke runs synchronously, so the raising thread waits until the UI thread
        // has updated the collection and properties.
        _log.EntryAdded += (_, e) => Application.Current.Dispatcher.Invoke(() =>
        {
            RecentActivity.Insert(0, e.FormattedLine);
            // The list is capped at the 20 newest lines; the oldest sits at the end and is dropped
            // first.
            while (RecentActivity.Count > 20)
            {
                RecentActivity.RemoveAt(RecentActivity.Count - 1);
            }

            TodayLogCount = _log.TodayCount;
            UpdateState();
        });

        _tcpClient.StatusChanged += (_, _) => Application.Current.Dispatcher.Invoke(UpdateState);
        _tcpServer.StatusChanged += (_, _) => Application.Current.Dispatcher.Invoke(UpdateState);
        _tcpServer.ClientConnected += (_, _) => Application.Current.Dispatcher.Invoke(UpdateState);
        _tcpServer.ClientDisconnected += (_, _) => Application.Current.Dispatcher.Invoke(UpdateState);
        _udp.StatusChanged += (_, _) => Application.Current.Dispatcher.Invoke(UpdateState);
        _serial.StatusChanged += (_, _) => Application.Current.Dispatcher.Invoke(UpdateState);

        UpdateState();
    }

    /// <summary>
    /// Public entry point so callers outside the class can force the same re-read that the Refresh
    /// command performs.
    /// </summary>
    public void UpdateState() => Refresh();

    [RelayCommand]
    private void Refresh()
    {
        TcpClientStatus = _tcpClient.Status;
        TcpServerStatus = _tcpServer.Status;
        UdpStatus = _udp.Status;
        SerialStatus = _serial.Status;
        // This count is reported whether or not the server is listening, unlike its share of
        // ActiveConnections.
        TcpServerClientCount = _tcpServer.Clients.Count;
        TodayLogCount = _log.TodayCount;
        // Server clients count only while listening; for example, a connected client, a listening
        // server with 3 clients, closed UDP and an open serial port give 1 + 3 + 0 + 1 = 5.
        ActiveConnections =
            (_tcpClient.IsConnected ? 1 : 0) +
            (_tcpServer.IsListening ? _tcpServer.Clients.Count : 0) +
            (_udp.IsListening ? 1 : 0) +
            (_serial.IsOpen ? 1 : 0);
    }

    [RelayCommand]
    private void Open(string page)
    {
        // The command parameter is passed unchanged as the navigation key.
        _navigation.Navigate(page);
    }
}
