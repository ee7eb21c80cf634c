/*
 * Main shell window, bound to MainViewModel. It subscribes to status events from the TCP client,
 * TCP server, UDP and serial services, and to new log entries, so the main status and the
 * dashboard both refresh on the UI thread. It also applies theme changes raised by the settings
 * page and records them in the current settings. On closing it may ask for confirmation, then
 * shuts down all four connection services.
 */
using System.ComponentModel;
using System.Windows;
using Microsoft.Extensions.DependencyInjection;
using VelveNor.App.Helpers;
using VelveNor.App.Services.Logging;
using VelveNor.App.Services.Network;
using VelveNor.App.Services.Serial;
using VelveNor.App.ViewModels;

namespace VelveNor.App;

public partial class MainWindow : Window
{
    private readonly MainViewModel _vm;
    private readonly ITcpClientService _tcpClient;
    private readonly ITcpServerService _tcpServer;
    private readonly IUdpService _udp;
    private readonly ISerialPortService _serial;

    public MainWindow(
        MainViewModel vm,
        ITcpClientService tcpClient,
        ITcpServerService tcpServer,
        IUdpService udp,
        ISerialPortService serial)
    {
        InitializeComponent();

        BrandingHelper.ApplyWindowIcon(this);

        _vm = vm;
        _tcpClient = tcpClient;
        _tcpServer = tcpServer;
        _udp = udp;
        _serial = serial;

        DataContext = vm;

        // Reads the static container, which OnStartup assigns before this window is resolved.
        var dashboard = App.Services.GetRequiredService<DashboardViewModel>();

        void Refresh()
        {
            // Invoke runs the refresh on the UI thread, whichever thread raised the event, and
            // blocks the raising thread until the refresh finishes.
            Dispatcher.Invoke(() =>
            {
                _vm.RefreshStatus();
                dashboard.UpdateState();
            });
        }

        _tcpClient.StatusChanged += (_, _) => Refresh();
        _tcpServer.StatusChanged += (_, _) => Refresh();
        _tcpServer.ClientConnected += (_, _) => Refresh();
        _tcpServer.ClientDisconnected += (_, _) => Refresh();
        _udp.StatusChanged += (_, _) => Refresh();
        _serial.StatusChanged += (_, _) => Refresh();
        App.Services.GetRequiredService<ILogService>().EntryAdded += (_, _) => Refresh();

        App.Services.GetRequiredService<SettingsViewModel>().ThemeChanged += (_, theme) =>
        {
            ThemeManager.ApplyTheme(theme);
            // Keeps the in-memory current settings in step with the theme just applied.
            App.Services.GetRequiredService<VelveNor.App.Services.Settings.ISettingsService>().Current.Theme = theme;
        };
    }

    /// <summary>
    /// e.Cancel is only honoured if set before the first await, so the confirmation and cancel step
    /// must stay ahead of the shutdown calls.
    /// </summary>
    private async void OnClosing(object sender, CancelEventArgs e)
    {
        if (_vm.ShouldConfirmExit())
        {
            var result = MessageBox.Show(
                "Active connections will be closed. Do you want to exit QIC Lite?",
                "Confirm Exit",
                MessageBoxButton.YesNo,
                MessageBoxImage.Question);

            if (result != MessageBoxResult.Yes)
            {
                e.Cancel = true;
                return;
            }
        }

        // Services are stopped one after another in this order; the handler returns to WPF at this
        // first await, so the remaining calls continue as the close proceeds.
        await _tcpClient.DisconnectAsync();
        await _tcpServer.StopAsync();
        await _udp.StopListeningAsync();
        _serial.Close();
    }
}
