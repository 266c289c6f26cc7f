using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Daldevel.Protocols.Core;
using Xunit;

namespace Daldevel.Protocols.Tests;

// SSH terminal sessions through the XtermSsh view (SshClient) against Debian's sshd: the shell, a command with its
// environment, port forwards, agent and X11 forwarding, monitoring.
[Collection("ssh")]
public sealed class SshSessionTests(SshServer server, ProxyServers proxies)
{
    private static readonly TimeSpan Wait = TimeSpan.FromSeconds(30);

    private sealed class Session : IDisposable
    {
        public readonly XtermSsh View;
        private readonly TaskCompletionSource connected = new(TaskCreationOptions.RunContinuationsAsynchronously);
        private readonly TaskCompletionSource disconnected = new(TaskCreationOptions.RunContinuationsAsynchronously);

        public Session(SshServer server, Action<XtermSsh>? setup = null)
        {
            File.Delete(server.KnownHosts);
            View = new XtermSsh
            {
                Host = "127.0.0.1", Port = server.Port, User = SshServer.User, Password = new SecretString(server.Password),
                Timeout = 20, FixedCellCount = new CellCount(80, 24)
            };
            View.Connected += (_, _) => connected.TrySetResult();
            View.Disconnected += (_, _) => disconnected.TrySetResult();
            setup?.Invoke(View);
            Assert.True(View.Connect());
        }

        public Task Connected => Task.WhenAny(connected.Task, disconnected.Task).Unwrap().WaitAsync(Wait)
            .ContinueWith(t => Assert.True(connected.Task.IsCompleted, $"not connected: {View.DisconnectionReason}"));

        public Task Disconnected => disconnected.Task.WaitAsync(Wait);

        // Waits until the screen shows the text.
        public async Task<string> ShowsAsync(string text)
        {
            var watch = Stopwatch.StartNew();
            string screen;
            while (!(screen = View.GetScreenText()).Contains(text))
            {
                Assert.True(watch.Elapsed < Wait, $"no \"{text}\" on the screen:\n{screen}");
                await Task.Delay(50);
            }

            return screen;
        }

        public void Dispose() => View.Disconnect();
    }

    [Fact]
    public async Task ShellShowsPromptRunsCommandResizesAndExits()
    {
        server.Start();
        using var session = new Session(server);
        await session.Connected;
        await session.ShowsAsync("\n$");

        session.View.SendText("echo out''put\r");
        await session.ShowsAsync("output");

        session.View.FixedCellCount = new CellCount(100, 30);
        session.View.SendText("sleep 1; stty size\r");
        await session.ShowsAsync("30 100");

        session.View.SendText("exit\r");
        await session.Disconnected;
        Assert.Equal(ConnectionState.Disconnected, session.View.State);
    }

    [Fact]
    public async Task CommandRunsWithoutShellWithEnvironmentAndLang()
    {
        server.Start("AcceptEnv LANG DLD_*");
        Environment.SetEnvironmentVariable("DLD_LOCAL", "from here");
        using var session = new Session(server, v =>
        {
            v.Command = "printf '[%s|%s|%s]\\n' \"$DLD_ONE\" \"$DLD_LOCAL\" \"$LANG\"";
            v.Env = new Dictionary<string, string> { ["DLD_ONE"] = "first value", ["DLD_LOCAL"] = "" };
            v.Language = "fr-FR";
        });
        await session.Disconnected;
        var screen = session.View.GetScreenText();
        Assert.True(screen.Replace("\n", "").Contains("[first value|from here|fr_FR.UTF-8]"), screen);
    }

    // A loopback echo server (it greets first) reached through the forward.
    private static async Task EchoesAsync(Stream stream)
    {
        var reader = new StreamReader(stream);
        Assert.Equal(BannerServer.Banner, await reader.ReadLineAsync().WaitAsync(Wait));
        await stream.WriteAsync("ping\n"u8.ToArray());
        Assert.Equal("ping", await reader.ReadLineAsync().WaitAsync(Wait));
    }

    private static async Task<byte[]> ReadAsync(Stream stream, int count)
    {
        var reply = new byte[count];
        await stream.ReadExactlyAsync(reply).AsTask().WaitAsync(Wait);
        return reply;
    }

    private static async Task<NetworkStream> Socks4Async(int port, int target)
    {
        var stream = new TcpClient("127.0.0.1", port).GetStream();
        await stream.WriteAsync(new byte[] { 4, 1, (byte)(target >> 8), (byte)target, 127, 0, 0, 1, (byte)'u', 0 });
        return stream;
    }

    private static async Task<NetworkStream> Socks5Async(int port, int target)
    {
        var stream = new TcpClient("127.0.0.1", port).GetStream();
        await stream.WriteAsync(new byte[] { 5, 1, 0 });
        Assert.Equal(new byte[] { 5, 0 }, await ReadAsync(stream, 2));
        await stream.WriteAsync(new byte[] { 5, 1, 0, 1, 127, 0, 0, 1, (byte)(target >> 8), (byte)target });
        return stream;
    }

    [Fact]
    public async Task ForwardsLocalDynamicAndRemotePorts()
    {
        server.Start();
        int local = ProxyServers.FreePort(), dynamic = ProxyServers.FreePort(), remote = ProxyServers.FreePort();
        var target = $"127.0.0.1:{proxies.Target.Port}";
        using var session = new Session(server, v =>
        {
            v.LocalForwards.Add(($"127.0.0.1:{local}", target));
            v.DynamicForwards.Add($"127.0.0.1:{dynamic}");
            v.RemoteForwards.Add(($"127.0.0.1:{remote}", target));
        });
        await session.Connected;

        // Once both sides have ended, the forward closes its side of the local connection.
        using (var client = new TcpClient("127.0.0.1", local))
        {
            var stream = client.GetStream();
            await EchoesAsync(stream);
            var inode = await ProxyServers.SocketInodeAsync(local, ((IPEndPoint)client.Client.LocalEndPoint!).Port);
            client.Client.Shutdown(SocketShutdown.Send);
            Assert.Equal(0, await stream.ReadAsync(new byte[1]).AsTask().WaitAsync(Wait));
            client.Client.Close();
            await ProxyServers.AssertClosedAsync(inode);
        }

        var socks4 = await Socks4Async(dynamic, proxies.Target.Port);
        Assert.Equal(90, (await ReadAsync(socks4, 8))[1]);
        await EchoesAsync(socks4);

        var socks5 = await Socks5Async(dynamic, proxies.Target.Port);
        var reply = await ReadAsync(socks5, 5);
        Assert.Equal(0, reply[1]);
        await ReadAsync(socks5, reply[4] + 2);
        await EchoesAsync(socks5);

        await EchoesAsync(new TcpClient("127.0.0.1", remote).GetStream());
    }

    [Fact]
    public async Task ForwardsAgentAndX11()
    {
        server.Start("X11Forwarding yes");
        var key = server.NewKey("ed25519");
        var display = Enumerable.Range(60 + Random.Shared.Next(100), 100).First(n => !File.Exists($"/tmp/.X{n}-lock"));
        var authority = Path.Combine(server.Folder, "xauthority");
        ProxyServers.Run("/usr/bin/xauth", $"-f {authority} add :{display} . {Convert.ToHexString(Guid.NewGuid().ToByteArray())}");
        using var xvfb = Process.Start(new ProcessStartInfo("Xvfb", $":{display} -screen 0 640x480x24 -nolisten tcp -auth {authority}")
            { RedirectStandardError = true })!;
        try
        {
            for (var i = 0; i < 100 && !File.Exists($"/tmp/.X11-unix/X{display}"); i++)
                await Task.Delay(50);
            using var session = new Session(server, v =>
            {
                v.Password = null;
                v.SshKeyPath = key;
                v.AgentForwarding = true;
                v.X11Forwarding = true;
                v.X11Display = $":{display}";
                v.XAuthorityPath = authority;
                v.Command = "ssh-add -l; xdpyinfo | grep dimensions; ssh -o BatchMode=yes -o StrictHostKeyChecking=no " +
                    $"-o UserKnownHostsFile=/dev/null -p {server.Port} {SshServer.User}@127.0.0.1 echo signed-''in";
            });
            await session.Disconnected;
            var screen = session.View.GetScreenText();
            Assert.True(screen.Contains("test (ED25519)") && screen.Contains("640x480 pixels") && screen.Contains("signed-in"), screen);
        }
        finally
        {
            xvfb.Kill();
        }
    }

    [Fact]
    public async Task MonitoringReportsCpuAndMemory()
    {
        server.Start();
        var updated = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        using var session = new Session(server, v =>
        {
            v.IsMonitoring = true;
            v.MonitoringUpdated += (_, _) => updated.TrySetResult();
        });
        await updated.Task.WaitAsync(Wait);
        Assert.InRange(session.View.MemLoad, 0.001f, 1f);
        Assert.InRange(session.View.CpuLoad, 0f, 1f);
    }

    private bool Logged(string text)
    {
        lock (server.Log)
            return server.Log.Any(l => l.Contains(text));
    }

    [Fact]
    public async Task RemoteForwardIsCancelledAndBreakAndSignalReachTheServer()
    {
        server.Start("LogLevel DEBUG1");
        var remote = ProxyServers.FreePort();
        using var session = new Session(server, v =>
        {
            v.RemoteForwards.Add(($"127.0.0.1:{remote}", $"127.0.0.1:{proxies.Target.Port}"));
            v.Command = "trap 'echo got-TERM; exit 3' TERM; echo ready; while :; do sleep 0.1; done";
        });
        await session.ShowsAsync("ready");
        session.View.SendBreak();
        session.View.SendSignal((int)Signal.SIGTERM);
        await session.ShowsAsync("got-TERM");
        await session.Disconnected;
        Assert.True(Logged("req break"));
        Assert.True(Logged("cancel-tcpip-forward"));
    }

    // With only password authentication offered and the terminal asking, a wrong stored password is tried once.
    [Fact]
    public async Task WrongPasswordOnTheTerminalIsSentOnce()
    {
        server.Start("KbdInteractiveAuthentication no");
        int start;
        lock (server.Log)
            start = server.Log.Count;
        using (var session = new Session(server, v =>
        {
            v.Password = new SecretString("wrong");
            v.InteractiveAuthOnTerminal = true;
        }))
        {
            await session.Disconnected;
            Assert.Equal(CompletionCode.ErrorInvalidPassword, session.View.DisconnectionReason);
        }

        // sshd logs the end of the connection after its failures.
        string[] LoggedSince()
        {
            lock (server.Log)
                return server.Log.Skip(start).ToArray();
        }

        var watch = Stopwatch.StartNew();
        while (!LoggedSince().Any(l => l.Contains("authenticating user")))
        {
            Assert.True(watch.Elapsed < Wait, "sshd did not log the end of the connection");
            await Task.Delay(50);
        }

        Assert.Single(LoggedSince(), l => l.Contains("Failed password"));
    }

    [Fact]
    public async Task RefusedForwardsAndWrongPasswordEndInErrors()
    {
        server.Start("AllowTcpForwarding no");
        int local = ProxyServers.FreePort(), dynamic = ProxyServers.FreePort(), remote = ProxyServers.FreePort();
        using (var session = new Session(server, v =>
        {
            v.LocalForwards.Add(($"127.0.0.1:{local}", $"127.0.0.1:{proxies.Target.Port}"));
            v.DynamicForwards.Add($"127.0.0.1:{dynamic}");
            v.RemoteForwards.Add(($"127.0.0.1:{remote}", $"127.0.0.1:{proxies.Target.Port}"));
        }))
        {
            await session.Connected;
            Assert.Equal(0, await new TcpClient("127.0.0.1", local).GetStream().ReadAsync(new byte[1]).AsTask().WaitAsync(Wait));
            Assert.Equal(91, (await ReadAsync(await Socks4Async(dynamic, proxies.Target.Port), 8))[1]);
            Assert.Equal(1, (await ReadAsync(await Socks5Async(dynamic, proxies.Target.Port), 2))[1]);
            Assert.Throws<SocketException>(() => new TcpClient("127.0.0.1", remote));
        }

        using (var session = new Session(server, v => v.Password = new SecretString("wrong")))
        {
            await session.Disconnected;
            Assert.Equal(CompletionCode.ErrorInvalidPassword, session.View.DisconnectionReason);
        }
    }
}
