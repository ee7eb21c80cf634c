using System.Net;
using System.Net.Sockets;
using VelveNor.App.Services.Tools;
using VelveNor.App.ViewModels;
using Xunit;

namespace VelveNor.Tests;

public class ToolsTests
{
    /// <summary>
    /// xUnit creates a new instance per test, so each test gets a fresh view model.
    /// </summary>
    private readonly ToolsViewModel _vm = new(new ConverterService(), new NetworkToolService());

    [Fact]
    public void Converts_text_and_decimal_to_hex_and_back()
    {
        _vm.TextInput = "AB\n";
        _vm.TextToHexCommand.Execute(null);
        // The text is converted through its bytes: "\n" becomes 0A, written as space-separated
        // upper-case pairs.
        Assert.Equal("41 42 0A", _vm.ConverterOutput);

        _vm.HexInput = "48 69";
        _vm.HexToTextCommand.Execute(null);
        Assert.Equal("Hi", _vm.ConverterOutput);

        _vm.DecimalInput = "255";
        _vm.DecimalToHexCommand.Execute(null);
        Assert.Equal("FF", _vm.ConverterOutput);

        // The 0x prefix is accepted. 0x1F4 = 1*256 + 15*16 + 4 = 500.
        _vm.HexInput = "0x1F4";
        _vm.HexToDecimalCommand.Execute(null);
        Assert.Equal("500", _vm.ConverterOutput);
        // A successful conversion leaves no error text.
        Assert.Empty(_vm.ConverterError);
    }

    [Fact]
    public void Invalid_hex_gives_error_text()
    {
        _vm.HexInput = "01 ZZ";
        _vm.HexToTextCommand.Execute(null);
        // On bad input the output is cleared and only the error is set.
        Assert.Empty(_vm.ConverterOutput);
        Assert.StartsWith("Invalid HEX format", _vm.ConverterError);

        _vm.DecimalInput = "12a";
        _vm.DecimalToHexCommand.Execute(null);
        Assert.Equal("Invalid decimal value.", _vm.ConverterError);
    }

    [Fact]
    public async Task Ping_of_loopback_succeeds()
    {
        // No host is set, so this relies on the default ping target replying from 127.0.0.1.
        await _vm.PingCommand.ExecuteAsync(null);
        Assert.StartsWith("Reply from 127.0.0.1", _vm.PingResult);
    }

    [Fact]
    public async Task Port_check_tells_open_from_closed()
    {
        // Port 0 lets the OS choose a free port, which is read back from LocalEndpoint.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        _vm.PortCheckPort = port.ToString();
        await _vm.CheckPortCommand.ExecuteAsync(null);
        Assert.Equal("Open", _vm.PortCheckResult);

        listener.Stop();
        // The same port is checked after Stop. Nothing listens there now, so it reads as closed.
        await _vm.CheckPortCommand.ExecuteAsync(null);
        Assert.Equal("Closed", _vm.PortCheckResult);

        _vm.PortCheckPort = "port";
        await _vm.CheckPortCommand.ExecuteAsync(null);
        Assert.Equal("Invalid port.", _vm.PortCheckResult);
    }
}
