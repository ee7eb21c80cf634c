/*
 * Exposes converter and network tools as bindable properties and commands. Each converter command
 * passes one input field to the converter service, plus the selected encoding for text
 * conversions, and writes the returned output and error into shared properties, so the last
 * command run decides what is shown. Network commands await the network service and store its
 * returned string as the result text.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using VelveNor.App.Helpers;
using VelveNor.App.Services.Tools;

namespace VelveNor.App.ViewModels;

public partial class ToolsViewModel : ObservableObject
{
    private readonly IConverterService _converter;
    private readonly INetworkToolService _network;

    public ToolsViewModel(IConverterService converter, INetworkToolService network)
    {
        _converter = converter;
        _network = network;
        ToolEncodings = EncodingHelper.SupportedEncodings;
        // Replaces the "UTF-8" field default with the first supported encoding; indexing throws if
        // the list is empty.
        SelectedToolEncoding = ToolEncodings[0];
    }

    public IReadOnlyList<string> ToolEncodings { get; }

    // ── Converter ──────────────────────────────────────────────
    [ObservableProperty] private string _textInput = string.Empty;
    [ObservableProperty] private string _hexInput = string.Empty;
    [ObservableProperty] private string _decimalInput = string.Empty;
    [ObservableProperty] private string _converterOutput = string.Empty;
    [ObservableProperty] private string _converterError = string.Empty;
    [ObservableProperty] private string _selectedToolEncoding = "UTF-8";

    [RelayCommand]
    private void TextToHex()
    {
        // The success flag is discarded here, so whatever output the service returns is shown even
        // alongside an error.
        var (_, output, error) = _converter.TextToHex(TextInput, SelectedToolEncoding);
        ConverterOutput = output;
        ConverterError = error;
    }

    [RelayCommand]
    private void HexToText()
    {
        var (success, output, error) = _converter.HexToText(HexInput, SelectedToolEncoding);
        // On failure the output is cleared so an earlier result isn't left next to the new error.
        ConverterOutput = success ? output : string.Empty;
        ConverterError = error;
    }

    [RelayCommand]
    private void DecimalToHex()
    {
        var (success, output, error) = _converter.DecimalToHex(DecimalInput);
        ConverterOutput = success ? output : string.Empty;
        ConverterError = error;
    }

    [RelayCommand]
    private void HexToDecimal()
    {
        // Reads the same HexInput as HexToText, but without an encoding.
        var (success, output, error) = _converter.HexToDecimal(HexInput);
        ConverterOutput = success ? output : string.Empty;
        ConverterError = error;
    }

    // ── Network ────────────────────────────────────────────────
    [ObservableProperty] private string _pingHost = "127.0.0.1";
    [ObservableProperty] private string _pingResult = string.Empty;

    [ObservableProperty] private string _portCheckHost = "127.0.0.1";
    [ObservableProperty] private string _portCheckPort = "80";
    [ObservableProperty] private string _portCheckTimeout = "3000";
    [ObservableProperty] private string _portCheckResult = string.Empty;

    [RelayCommand]
    private async Task PingAsync()
    {
        PingResult = await _network.PingAsync(PingHost);
    }

    [RelayCommand]
    private async Task CheckPortAsync()
    {
        // Only parsing is checked here, so a value such as "70000" still reaches the service.
        if (!int.TryParse(PortCheckPort, out int port))
        {
            PortCheckResult = "Invalid port.";
            return;
        }
        if (!int.TryParse(PortCheckTimeout, out int timeout))
        {
            // An unparsable timeout falls back to the same 3000 used as the field default.
            timeout = 3000;
        }

        PortCheckResult = await _network.CheckPortAsync(PortCheckHost, port, timeout);
    }
}
