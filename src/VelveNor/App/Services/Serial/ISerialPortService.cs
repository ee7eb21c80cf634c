/*
 * Contract for a single serial port: list port names, open with settings passed as strings, send
 * and close, with events for data, status and errors.
 */
using VelveNor.App.Models;

namespace VelveNor.App.Services.Serial;

public interface ISerialPortService
{
    ConnectionStatus Status { get; }

    bool IsOpen { get; }

    string PortName { get; }

    event EventHandler<byte[]>? DataReceived;

    event EventHandler<ConnectionStatus>? StatusChanged;

    event EventHandler<string>? ErrorOccurred;

    string[] GetAvailablePorts();

    void Open(string portName, int baudRate, int dataBits, string stopBits, string parity, string handshake);

    void Close();

    void Send(byte[] data);
}
