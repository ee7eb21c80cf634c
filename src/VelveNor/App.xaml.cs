/*
 * Boots the WPF application. It registers every service, view model and the main window as a
 * singleton in a dependency injection container, then loads saved settings, applies the saved
 * theme, and resolves and shows the main window. The static Services property is assigned at the
 * start of OnStartup, before anything else is resolved, so the main window's constructor can
 * already read it. Navigation keys map to the shared view model instances, so returning to a page
 * brings back the same object with its state intact.
 */
using System.Windows;
using Microsoft.Extensions.DependencyInjection;
using VelveNor.App.Helpers;
using VelveNor.App.Services.Logging;
using VelveNor.App.Services.Navigation;
using VelveNor.App.Services.Network;
using VelveNor.App.Services.Serial;
using VelveNor.App.Services.Settings;
using VelveNor.App.Services.Templates;
using VelveNor.App.Services.Tools;
using VelveNor.App.ViewModels;
using VelveNor.App.Views;

namespace VelveNor.App;

public partial class App : Application
{
    /// <summary>
    /// Holds null until OnStartup assigns it, so any read before startup fails.
    /// </summary>
    public static IServiceProvider Services { get; private set; } = null!;

    protected override void OnStartup(StartupEventArgs e)
    {
        base.OnStartup(e);

        Services = ConfigureServices();

        var settingsService = Services.GetRequiredService<ISettingsService>();
        // Settings are loaded before the theme is applied and before the window exists, so the
        // first render already uses the saved theme.
        settingsService.Load();
        ThemeManager.ApplyTheme(settingsService.Current.Theme);

        var window = Services.GetRequiredService<MainWindow>();
        window.Show();
    }

    private static IServiceProvider ConfigureServices()
    {
        var services = new ServiceCollection();

        services.AddSingleton<ISettingsService, SettingsService>();
        services.AddSingleton<ILogService, LogService>();
        services.AddSingleton<IExportService, ExportService>();
        services.AddSingleton<IMessageTemplateService, MessageTemplateService>();
        services.AddSingleton<IConverterService, ConverterService>();
        services.AddSingleton<INetworkToolService, NetworkToolService>();

        services.AddSingleton<ITcpClientService, TcpClientService>();
        services.AddSingleton<ITcpServerService, TcpServerService>();
        services.AddSingleton<IUdpService, UdpService>();
        services.AddSingleton<ISerialPortService, SerialPortService>();

        services.AddSingleton<DashboardViewModel>();
        services.AddSingleton<TcpClientViewModel>();
        services.AddSingleton<TcpServerViewModel>();
        services.AddSingleton<UdpViewModel>();
        services.AddSingleton<SerialPortViewModel>();
        services.AddSingleton<ToolsViewModel>();
        services.AddSingleton<MessageTemplatesViewModel>();
        services.AddSingleton<SettingsViewModel>();
        services.AddSingleton<AboutViewModel>();
        services.AddSingleton<MainViewModel>();

        // The factory resolves view models lazily by page key. Key matching is exact and
        // case-sensitive: "Udp" gives UdpViewModel, while "udp" or any unknown key falls back to
        // DashboardViewModel.
        services.AddSingleton<INavigationService>(sp => new NavigationService(key => key switch
        {
            "Dashboard" => sp.GetRequiredService<DashboardViewModel>(),
            "TcpClient" => sp.GetRequiredService<TcpClientViewModel>(),
            "TcpServer" => sp.GetRequiredService<TcpServerViewModel>(),
            "Udp" => sp.GetRequiredService<UdpViewModel>(),
            "SerialPort" => sp.GetRequiredService<SerialPortViewModel>(),
            "Tools" => sp.GetRequiredService<ToolsViewModel>(),
            "MessageTemplates" => sp.GetRequiredService<MessageTemplatesViewModel>(),
            "Settings" => sp.GetRequiredService<SettingsViewModel>(),
            "About" => sp.GetRequiredService<AboutViewModel>(),
            _ => sp.GetRequiredService<DashboardViewModel>()
        }));

        // Resolving the window also pulls its constructor dependencies, the main view model and
        // the four connection services, from this container.
        services.AddSingleton<MainWindow>();

        return services.BuildServiceProvider();
    }
}
