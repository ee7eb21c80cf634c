using System.Collections.Concurrent;
using System.Diagnostics;
using VelveNor.App.Models;
using VelveNor.App.Services.Serial;
using Xunit;

namespace VelveNor.Tests;

public class SerialTests
{
    [Fact]
    public async Task Bytes_go_both_ways_over_a_socat_pty_pair()
    {
        var folder = Directory.CreateTempSubdirectory("qic-serial-").FullName;
        var (a, b) = (Path.Combine(folder, "a"), Path.Combine(folder, "b"));
        // socat links two pseudo-terminals back to back, so bytes written to one path come out of
        // the other. The test needs socat on the PATH.
        using var socat = Process.Start("socat", $"pty,raw,echo=0,link={a} pty,raw,echo=0,link={b}");
        try
        {
            // socat creates the link files only once the ptys exist, so opening before this point
            // would fail.
            await Wait.Until(() => File.Exists(a) && File.Exists(b));
            var left = new SerialPortService();
            var right = new SerialPortService();
            var atLeft = new ConcurrentQueue<byte>();
            var atRight = new ConcurrentQueue<byte>();
            left.DataReceived += (_, d) => Array.ForEach(d, atLeft.Enqueue);
            right.DataReceived += (_, d) => Array.ForEach(d, atRight.Enqueue);

            left.Open(a, 115200, 8, "One", "None", "None");
            right.Open(b, 115200, 8, "One", "None", "None");
            Assert.Equal(ConnectionStatus.Connected, left.Status);
            Assert.True(left.IsOpen);

            left.Send([0x01, 0x02, 0xFF]);
            right.Send("OK\r\n"u8.ToArray());
            // 3 and 4 are the byte lengths of the two payloads. The queues hold single bytes,
            // however many events delivered them.
            await Wait.Until(() => atRight.Count == 3 && atLeft.Count == 4);
            Assert.Equal(new byte[] { 0x01, 0x02, 0xFF }, atRight);
            Assert.Equal("OK\r\n"u8.ToArray(), atLeft);

            left.Close();
            right.Close();
            Assert.Equal(ConnectionStatus.Disconnected, left.Status);
        }
        finally
        {
            // The kill sits in finally, so a failed assertion still stops socat.
            socat.Kill();
        }
    }

    [Fact]
    public void Opening_a_missing_port_is_reported()
    {
        var serial = new SerialPortService();
        string? error = null;
        serial.ErrorOccurred += (_, m) => error = m;
        // The test expects no exception here. The failure arrives as an ErrorOccurred message
        // instead.
        serial.Open("/dev/qic-no-such-port", 9600, 8, "One", "None", "None");
        Assert.StartsWith("Cannot open /dev/qic-no-such-port", error);
        Assert.Equal(ConnectionStatus.Disconnected, serial.Status);
        Assert.False(serial.IsOpen);
    }
}
