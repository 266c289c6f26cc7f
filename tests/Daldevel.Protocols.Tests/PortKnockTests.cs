using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using Daldevel.Protocols;
using Xunit;

namespace Daldevel.Protocols.Tests;

public class PortKnockTests
{
    public PortKnockTests() => PumpContext.Init();

    private static Task<CompletionCode> KnockAsync(PortKnockClient client)
    {
        var completed = new TaskCompletionSource<CompletionCode>(TaskCreationOptions.RunContinuationsAsynchronously);
        client.Completed += (_, _) => completed.TrySetResult(client.DisconnectionReason);
        Assert.Equal(CompletionCode.SUCCESS, client.BeginKnock());
        return completed.Task.WaitAsync(TimeSpan.FromSeconds(20));
    }

    [Fact]
    public async Task Tcp_and_udp_knocks_arrive_in_order_with_the_interval()
    {
        var clock = Stopwatch.StartNew();
        var arrivals = new List<(int port, long time)>();
        var tcp1 = new TcpListener(IPAddress.Loopback, 0);
        var tcp2 = new TcpListener(IPAddress.Loopback, 0);
        using var udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
        tcp1.Start();
        tcp2.Start();
        var port1 = ((IPEndPoint)tcp1.LocalEndpoint).Port;
        var port2 = ((IPEndPoint)tcp2.LocalEndpoint).Port;
        var udpPort = ((IPEndPoint)udp.Client.LocalEndPoint!).Port;

        // each knock waited for on a thread of its own, so that its time is taken as it arrives, not when a busy pool runs on
        Task Record(Action knock, int port) => Task.Factory.StartNew(() =>
        {
            knock();
            lock (arrivals)
            {
                arrivals.Add((port, clock.ElapsedMilliseconds));
            }
        }, TaskCreationOptions.LongRunning);

        IPEndPoint? sender = null;
        var listening = Task.WhenAll(Record(() => tcp1.AcceptSocket(), port1), Record(() => udp.Receive(ref sender), udpPort),
            Record(() => tcp2.AcceptSocket(), port2));

        var client = new PortKnockClient
        {
            Host = "127.0.0.1",
            Interval = 300,
            KnockSequence =
            [
                new PortKnockClient.Knock(PortKnockClient.PortType.TCP, port1),
                new PortKnockClient.Knock(PortKnockClient.PortType.UDP, udpPort),
                new PortKnockClient.Knock(PortKnockClient.PortType.TCP, port2)
            ]
        };

        Assert.Equal(CompletionCode.SUCCESS, await KnockAsync(client));
        await listening.WaitAsync(TimeSpan.FromSeconds(5));
        tcp1.Stop();
        tcp2.Stop();

        Assert.Equal([port1, udpPort, port2], arrivals.Select(a => a.port));
        Assert.True(arrivals[1].time - arrivals[0].time >= 250, $"{arrivals[1].time - arrivals[0].time} ms");
        Assert.True(arrivals[2].time - arrivals[1].time >= 250, $"{arrivals[2].time - arrivals[1].time} ms");
    }

    [Fact]
    public async Task Knock_without_a_host_completes_with_the_failure()
    {
        var client = new PortKnockClient { KnockSequence = [new PortKnockClient.Knock(PortKnockClient.PortType.UDP, 9)] };

        Assert.Equal(CompletionCode.FAIL_INVALID_ARG, await KnockAsync(client));
    }
}
