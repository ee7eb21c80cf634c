using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Text;
using VelveNor.App.Models;
using VelveNor.App.Services.Network;
using Xunit;

namespace VelveNor.Tests;

public class NetworkTests
{
    internal static int FreePort(SocketType type = SocketType.Stream)
    {
        using var socket = new Socket(AddressFamily.InterNetwork, type, type == SocketType.Stream ? ProtocolType.Tcp : ProtocolType.Udp);
        socket.Bind(new IPEndPoint(IPAddress.Loopback, 0));
        return ((IPEndPoint)socket.LocalEndPoint!).Port;
    }

    [Fact]
    public async Task Tcp_server_and_client_talk_both_ways_broadcast_and_disconnect()
    {
        var port = FreePort();
        var server = new TcpServerService();
        var fromClients = new ConcurrentQueue<string>();
        server.DataReceived += (_, e) => fromClients.Enqueue(Encoding.ASCII.GetString(e.Data));
        await server.StartAsync(port);
        Assert.Equal(ConnectionStatus.Listening, server.Status);

        var first = new TcpClientService();
        var second = new TcpClientService();
        var firstGot = new StringBuilder();
        var secondGot = new StringBuilder();
        var firstErrors = new List<string>();
        first.DataReceived += (_, d) => { lock (firstGot) firstGot.Append(Encoding.ASCII.GetString(d)); };
        second.DataReceived += (_, d) => { lock (secondGot) secondGot.Append(Encoding.ASCII.GetString(d)); };
        first.ErrorOccurred += (_, m) => firstErrors.Add(m);

        await first.ConnectAsync("127.0.0.1", port, 2000);
        Assert.True(first.IsConnected);
        Assert.Equal($"127.0.0.1:{port}", first.Endpoint);
        await Wait.Until(() => server.Clients.Count == 1);
        var client = server.Clients[0];
        Assert.StartsWith("127.0.0.1:", client.Display);

        await first.SendAsync(Encoding.ASCII.GetBytes("ping"));
        await Wait.Until(() => fromClients.Contains("ping"));
        await server.SendToClientAsync(client.Id, Encoding.ASCII.GetBytes("pong"));
        await Wait.Until(() => firstGot.ToString() == "pong");

        await second.ConnectAsync("127.0.0.1", port, 2000);
        await Wait.Until(() => server.Clients.Count == 2);
        await server.BroadcastAsync(Encoding.ASCII.GetBytes("all"));
        await Wait.Until(() => firstGot.ToString() == "pongall" && secondGot.ToString() == "all");

        var disconnected = new List<string>();
        server.ClientDisconnected += (_, id) => disconnected.Add(id);
        await server.DisconnectClientAsync(client.Id);
        await Wait.Until(() => first.Status == ConnectionStatus.Disconnected);
        Assert.Contains(firstErrors, m => m.Contains("Connection closed"));
        Assert.Equal([client.Id], disconnected);

        await server.StopAsync();
        await Wait.Until(() => second.Status == ConnectionStatus.Disconnected);
        Assert.Empty(server.Clients);
        Assert.False(server.IsListening);
    }

    [Fact]
    public async Task Refused_connection_and_port_in_use_are_reported_not_thrown()
    {
        var client = new TcpClientService();
        var statuses = new List<ConnectionStatus>();
        string? error = null;
        client.StatusChanged += (_, s) => statuses.Add(s);
        client.ErrorOccurred += (_, m) => error = m;
        await client.ConnectAsync("127.0.0.1", FreePort(), 2000);
        Assert.Equal([ConnectionStatus.Connecting, ConnectionStatus.Disconnected], statuses);
        Assert.StartsWith("Cannot connect to 127.0.0.1:", error);

        var listener = new TcpListener(IPAddress.Any, 0);
        listener.Start();
        var server = new TcpServerService();
        server.ErrorOccurred += (_, m) => error = m;
        await server.StartAsync(((IPEndPoint)listener.LocalEndpoint).Port);
        listener.Stop();
        Assert.StartsWith("Cannot listen on port", error);
        Assert.Equal(ConnectionStatus.Disconnected, server.Status);
    }

    [Fact]
    public async Task Udp_receiver_gets_the_bytes_and_the_senders_port()
    {
        var receiverPort = FreePort(SocketType.Dgram);
        var receiver = new UdpService();
        var received = new ConcurrentQueue<UdpDataReceivedEventArgs>();
        receiver.DataReceived += (_, e) => received.Enqueue(e);
        await receiver.StartListeningAsync(receiverPort);
        Assert.True(receiver.IsListening);

        var sender = new UdpService();
        await sender.SendAsync("127.0.0.1", receiverPort, [1, 2, 3], false);
        await Wait.Until(() => received.Count == 1);

        var senderPort = FreePort(SocketType.Dgram);
        await sender.StartListeningAsync(senderPort);
        await sender.SendAsync("127.0.0.1", receiverPort, [4, 5], false);
        await Wait.Until(() => received.Count == 2);

        var last = received.Last();
        Assert.Equal(("127.0.0.1", senderPort), (last.SenderIp, last.SenderPort));
        Assert.Equal(new byte[] { 1, 2, 3, 4, 5 }, received.SelectMany(e => e.Data));

        await sender.StopListeningAsync();
        await receiver.StopListeningAsync();
        Assert.Equal(ConnectionStatus.Disconnected, receiver.Status);
    }
}
