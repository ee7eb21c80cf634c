using System.ComponentModel;
using VelveNor.App.Models;
using VelveNor.App.Services.Navigation;
using VelveNor.App.Services.Network;
using VelveNor.App.Services.Serial;
using VelveNor.App.Services.Settings;
using VelveNor.App.Services.Templates;
using VelveNor.App.Services.Tools;
using VelveNor.App.ViewModels;
using Xunit;

namespace VelveNor.Tests;

public class ShellTests
{
    private readonly SettingsService _settings = new();
    private readonly TcpClientService _tcpClient = new();
    private readonly TcpServerService _tcpServer = new();
    private readonly ToolsViewModel _tools = new(new ConverterService(), new NetworkToolService());
    private readonly MessageTemplatesViewModel _templates;
    private readonly MainViewModel _vm;

    public ShellTests()
    {
        // The config folder is switched before Load, so each test starts from default settings.
        TempConfig.Use();
        _settings.Load();
        _templates = new MessageTemplatesViewModel(new MessageTemplateService());
        // The factory hands back _templates itself so Assert.Same can check the navigated page.
        // Any other key gets the tools page.
        var navigation = new NavigationService(key => key switch
        {
            "MessageTemplates" => _templates,
            "Settings" => new SettingsViewModel(_settings),
            _ => _tools
        });
        // The same client, server and settings instances go in, so the test drives the state the
        // view model reports.
        _vm = new MainViewModel(navigation, _tcpClient, _tcpServer, new UdpService(), new SerialPortService(), _settings);
    }

    [Fact]
    public void Navigate_command_changes_page_and_title()
    {
        var changed = new List<string?>();
        ((INotifyPropertyChanged)_vm).PropertyChanged += (_, e) => changed.Add(e.PropertyName);
        _vm.NavigateCommand.Execute("MessageTemplates");

        Assert.Same(_templates, _vm.CurrentViewModel);
        Assert.Equal("Message Templates", _vm.CurrentTitle);
        Assert.Contains(nameof(MainViewModel.CurrentViewModel), changed);

        _vm.NavigateCommand.Execute("Settings");
        Assert.IsType<SettingsViewModel>(_vm.CurrentViewModel);
        Assert.Equal("Settings", _vm.CurrentTitle);
    }

    [Fact]
    public async Task Status_and_exit_check_follow_the_connections()
    {
        Assert.False(_vm.ShouldConfirmExit());

        var port = NetworkTests.FreePort();
        await _tcpServer.StartAsync(port);
        await _tcpClient.ConnectAsync("127.0.0.1", port, 2000);
        // The server accepts on its own thread. The test waits until it has counted the client
        // before reading status.
        await Wait.Until(() => _tcpServer.Clients.Count == 1);
        // RefreshStatus is called after each change, before the status properties are read.
        _vm.RefreshStatus();

        Assert.Equal((ConnectionStatus.Connected, ConnectionStatus.Listening), (_vm.TcpClientStatus, _vm.TcpServerStatus));
        // One connected client plus one listening server make two.
        Assert.Equal(2, _vm.ActiveConnectionCount);
        Assert.Equal("2 active connection(s)", _vm.GlobalStatus);
        Assert.True(_vm.ShouldConfirmExit());

        // The prompt also depends on this setting. With it off, no confirmation is asked even with
        // two connections open.
        _settings.Current.ConfirmBeforeExitIfConnected = false;
        Assert.False(_vm.ShouldConfirmExit());

        await _tcpClient.DisconnectAsync();
        await _tcpServer.StopAsync();
        _vm.RefreshStatus();
        Assert.Equal("Ready", _vm.GlobalStatus);
    }
}
