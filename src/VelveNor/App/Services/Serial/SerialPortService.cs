/*
 * Wraps one SerialPort. Open turns the string settings into enums, opens the port and subscribes
 * to its DataReceived event, which SerialPort raises on a secondary thread. Close takes the port
 * out of the field atomically, so only one caller unsubscribes, disposes it and reports
 * Disconnected.
 */
using System.IO.Ports;
using VelveNor.App.Models;

namespace VelveNor.App.Services.Serial;

public sealed class SerialPortService : ISerialPortService
{
    private SerialPort? _port;

    public ConnectionStatus Status { get; private set; }

    /// <summary>
    /// Read from the port itself, while Status changes only through Open and Close.
    /// </summary>
    public bool IsOpen => _port?.IsOpen == true;

    public string PortName { get; private set; } = string.Empty;

    public event EventHandler<byte[]>? DataReceived;

    public event EventHandler<ConnectionStatus>? StatusChanged;

    public event EventHandler<string>? ErrorOccurred;

    public string[] GetAvailablePorts() => SerialPort.GetPortNames();

    public void Open(string portName, int baudRate, int dataBits, string stopBits, string parity, string handshake)
    {
        // Any port already open is closed first, which raises Disconnected before the new attempt.
        Close();
        SerialPort? port = null;
        try
        {
            // Enum.Parse is case-sensitive and throws on an unknown name; that, like a busy port
            // in Open, lands in the catch.
            port = new SerialPort(portName, baudRate, Enum.Parse<Parity>(parity), dataBits, Enum.Parse<StopBits>(stopBits))
            {
                Handshake = Enum.Parse<Handshake>(handshake)
            };
            port.Open();
        }
        catch (Exception ex)
        {
            // port is still null if the constructor or a parse failed.
            port?.Dispose();
            ErrorOccurred?.Invoke(this, $"Cannot open {portName}: {ex.Message}");
            return;
        }

        port.DataReceived += OnDataReceived;
        _port = port;
        PortName = portName;
        SetStatus(ConnectionStatus.Connected);
    }

    public void Close()
    {
        var port = Interlocked.Exchange(ref _port, null);
        if (port is null) return;
        port.DataReceived -= OnDataReceived;
        port.Dispose();
        SetStatus(ConnectionStatus.Disconnected);
    }

    public void Send(byte[] data)
    {
        try
        {
            _port?.Write(data, 0, data.Length);
        }
        catch (Exception ex)
        {
            ErrorOccurred?.Invoke(this, "Send failed: " + ex.Message);
        }
    }

    private void OnDataReceived(object sender, SerialDataReceivedEventArgs e)
    {
        // Uses the port that raised the event, not _port, which Close may already have cleared.
        var port = (SerialPort)sender;
        try
        {
            var buffer = new byte[port.BytesToRead];
            var read = port.Read(buffer, 0, buffer.Length);
            // Only the bytes actually read are passed on, as a new array.
            if (read > 0) DataReceived?.Invoke(this, buffer[..read]);
        }
        catch (Exception ex)
        {
            ErrorOccurred?.Invoke(this, "Receive failed: " + ex.Message);
        }
    }

    private void SetStatus(ConnectionStatus status)
    {
        if (Status == status) return;
        Status = status;
        StatusChanged?.Invoke(this, status);
    }
}
