using System.Net;
using System.Net.Sockets;
using System.Text;
using Daldevel.Protocols;
using Xunit;

namespace Daldevel.Protocols.Tests;

// In the collection of the SSH tests, which go through the same proxies (one set of proxy users at a time).
[Collection("ssh")]
public class ProxyTunnelTests
{
    private readonly ProxyServers servers;

    public ProxyTunnelTests(ProxyServers servers)
    {
        this.servers = servers;
        PumpContext.Init();
    }

    private ProxyTunnel NewTunnel(string proxy, string? password)
    {
        var tunnel = new ProxyTunnel
        {
            Host = "127.0.0.1",
            Port = servers.Target.Port,
            LocalHost = "127.0.0.1",
            ProxyHost = "127.0.0.1",
            ProxyPort = servers.SocksPort,
            ProxyPassword = password == null ? null! : new SecretString(password)
        };

        switch (proxy)
        {
            case "socks4": tunnel.ProxyType = ProxyType.PROXY_TYPE_SOCKS4; break;
            case "socks4a":
                // dante takes no host names in SOCKS4a requests: the name is resolved here.
                tunnel.ProxyType = ProxyType.PROXY_TYPE_SOCKS4A;
                tunnel.ProxyResolveHint = ProxyResolveHint.PROXY_RESOLVE_LOCAL;
                break;
            case "socks5": tunnel.ProxyType = ProxyType.PROXY_TYPE_SOCKS5; break;
            case "socks5-user":
                tunnel.ProxyType = ProxyType.PROXY_TYPE_SOCKS5;
                tunnel.ProxyUser = ProxyServers.SocksUser;
                break;
            case "http":
                tunnel.ProxyType = ProxyType.PROXY_TYPE_HTTP;
                tunnel.ProxyPort = servers.HttpPort;
                tunnel.ProxyUser = ProxyServers.HttpUser;
                break;
        }

        return tunnel;
    }

    private static async Task<CompletionCode> ConnectAsync(ProxyTunnel tunnel)
    {
        var completed = new TaskCompletionSource<CompletionCode>(TaskCreationOptions.RunContinuationsAsynchronously);
        tunnel.Completed += (_, code) => completed.TrySetResult(code);
        Assert.Equal(CompletionCode.SUCCESS, tunnel.Connect());
        return await completed.Task.WaitAsync(TimeSpan.FromSeconds(30));
    }

    // What the server sends first reaches the local side, then the local side's bytes come back; once both sides
    // have ended, the tunnel closes its side of the local connection.
    private static async Task AssertRelaysAsync(int localPort)
    {
        using var client = new TcpClient();
        await client.ConnectAsync("127.0.0.1", localPort);
        var reader = new StreamReader(client.GetStream(), Encoding.ASCII);
        Assert.Equal(BannerServer.Banner, await reader.ReadLineAsync().WaitAsync(TimeSpan.FromSeconds(10)));
        await client.GetStream().WriteAsync(Encoding.ASCII.GetBytes("ping\n"));
        Assert.Equal("ping", await reader.ReadLineAsync().WaitAsync(TimeSpan.FromSeconds(10)));

        var inode = await ProxyServers.SocketInodeAsync(localPort, ((IPEndPoint)client.Client.LocalEndPoint!).Port);
        client.Client.Shutdown(SocketShutdown.Send);
        Assert.Null(await reader.ReadLineAsync().WaitAsync(TimeSpan.FromSeconds(10)));
        client.Dispose();
        await ProxyServers.AssertClosedAsync(inode);
    }

    [Theory]
    [InlineData("socks4")]
    [InlineData("socks4a")]
    [InlineData("socks5")]
    [InlineData("socks5-user")]
    [InlineData("http")]
    public async Task Local_port_relays_to_a_server_through_the_proxy(string proxy)
    {
        var tunnel = NewTunnel(proxy, servers.Password);

        Assert.Equal(CompletionCode.SUCCESS, await ConnectAsync(tunnel));
        Assert.NotEqual(0, tunnel.LocalPort);
        await AssertRelaysAsync(tunnel.LocalPort);
        await AssertRelaysAsync(tunnel.LocalPort);
        tunnel.Disconnect();
    }

    [Theory]
    [InlineData("socks5-user", CompletionCode.FAIL_PERMISSION_DENIED)]
    [InlineData("http", CompletionCode.FAIL_PERMISSION_DENIED)]
    public async Task Refused_proxy_reports_failure(string proxy, CompletionCode expected)
    {
        var tunnel = NewTunnel(proxy, "wrong");

        Assert.Equal(expected, await ConnectAsync(tunnel));
        Assert.Equal(ProxyTunnel.State.Idle, tunnel.ConnectionState);
    }

    [Fact]
    public async Task Proxy_that_does_not_answer_reports_failure()
    {
        var tunnel = NewTunnel("socks5", null);
        tunnel.ProxyPort = ProxyServers.FreePort();

        var code = await ConnectAsync(tunnel);

        Assert.IsType<SocketException>(tunnel.DisconnectionCause);
        Assert.Equal(tunnel.DisconnectionCause.Message, DaldevelProtocolsHelper.StringFromError(code));
    }

    [Fact]
    public async Task Http_proxy_asks_for_the_password_it_refused()
    {
        var tunnel = NewTunnel("http", null);
        var asked = 0;
        tunnel.Interactive += (_, question) =>
        {
            asked++;
            question.Response = new SecretString(servers.Password);
        };

        Assert.Equal(CompletionCode.SUCCESS, await ConnectAsync(tunnel));
        Assert.Equal(1, asked);
        await AssertRelaysAsync(tunnel.LocalPort);
        tunnel.Disconnect();
    }
}
