using VelveNor.App.Services.Settings;
using VelveNor.App.ViewModels;
using Xunit;

namespace VelveNor.Tests;

public class SettingsTests
{
    private readonly SettingsService _service = new();

    /// <summary>
    /// xUnit builds a new instance per test, so each test loads from its own empty config folder.
    /// </summary>
    public SettingsTests()
    {
        TempConfig.Use();
        _service.Load();
    }

    [Fact]
    public void Saved_value_is_loaded_by_a_fresh_service_and_theme_change_is_raised()
    {
        var vm = new SettingsViewModel(_service);
        string? theme = null;
        vm.ThemeChanged += (_, t) => theme = t;
        vm.TcpDefaultPort = 8080;
        vm.SerialParity = "Even";
        vm.Theme = "Dark";
        vm.SaveCommand.Execute(null);
        Assert.Equal("Dark", theme);

        // A second service must read from disk, which proves the values were saved and not only
        // held in memory.
        var fresh = new SettingsService();
        fresh.Load();
        Assert.Equal(8080, fresh.Current.TcpClient.DefaultPort);
        Assert.Equal("Even", fresh.Current.Serial.DefaultParity);
        Assert.Equal("Dark", new SettingsViewModel(fresh).Theme);
    }

    [Fact]
    public void Reset_brings_the_defaults_back_onto_the_page()
    {
        var vm = new SettingsViewModel(_service);
        vm.MaxLogLineCount = 10;
        vm.UdpRemotePort = 9999;
        vm.SaveCommand.Execute(null);

        vm.ResetCommand.Execute(null);
        // 5000, 5002 and "Light" are the defaults that reset should restore.
        Assert.Equal((5000, 5002, "Light"), (vm.MaxLogLineCount, vm.UdpRemotePort, vm.Theme));

        // Reset also persists: a fresh load sees 5000, not the saved 10.
        var fresh = new SettingsService();
        fresh.Load();
        Assert.Equal(5000, fresh.Current.MaxLogLineCount);
    }
}
