/*
 * Default serial options; stop bits, parity and handshake are stored as enum member names, such as
 * One and None.
 */
namespace VelveNor.App.Models;

public sealed class SerialSettings
{
    public int DefaultBaudRate { get; set; } = 9600;
    public int DefaultDataBits { get; set; } = 8;
    public string DefaultStopBits { get; set; } = "One";
    public string DefaultParity { get; set; } = "None";
    public string DefaultHandshake { get; set; } = "None";
}
