using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Xunit;

namespace Daldevel.Protocols.Tests;

// Telnet sessions through the XtermTelnet view (Telnet) against Debian's inetutils-telnetd, run by socat for each
// connection on 127.0.0.1, logging in as the user that SshServer makes: directly, through dante (SOCKS5) and through
// a telnet proxy.
[Collection("ssh")]
public sealed class TelnetTests : IDisposable
{
    private static readonly TimeSpan Wait = TimeSpan.FromSeconds(30);
    private readonly SshServer server;
    private readonly ProxyServers proxies;
    private readonly List<Process> processes = new();
    private readonly int port = ProxyServers.FreePort();

    public TelnetTests(SshServer server, ProxyServers proxies)
    {
        this.server = server;
        this.proxies = proxies;
        ProxyServers.Start(processes, "/usr/bin/socat",
            $"TCP-LISTEN:{port},bind=127.0.0.1,reuseaddr,fork EXEC:/usr/sbin/telnetd,nofork", port);
    }

    public void Dispose()
    {
        foreach (var process in processes)
        {
            process.Kill(true);
            process.WaitForExit();
        }
    }

    private sealed class Session : IDisposable
    {
        public readonly XtermTelnet View;
        private readonly TaskCompletionSource connected = new(TaskCreationOptions.RunContinuationsAsynchronously);
        private readonly TaskCompletionSource disconnected = new(TaskCreationOptions.RunContinuationsAsynchronously);

        public Session(XtermTelnet view)
        {
            View = view;
            View.Connected += (_, _) => connected.TrySetResult();
            View.Disconnected += (_, _) => disconnected.TrySetResult();
            Assert.True(View.Connect());
        }

        public Task Connected => Task.WhenAny(connected.Task, disconnected.Task).Unwrap().WaitAsync(Wait)
            .ContinueWith(t => Assert.True(connected.Task.IsCompleted, $"not connected: {View.DisconnectionReason}\n{View.GetScreenText()}"));

        public Task Disconnected => disconnected.Task.WaitAsync(Wait);

        // Waits until the screen shows the text.
        public async Task ShowsAsync(string text)
        {
            var watch = Stopwatch.StartNew();
            string screen;
            while (!(screen = View.GetScreenText()).Contains(text))
            {
                Assert.True(watch.Elapsed < Wait, $"no \"{text}\" on the screen:\n{screen}");
                await Task.Delay(50);
            }
        }

        public void Dispose() => View.Disconnect();
    }

    private XtermTelnet NewView(int? at = null) => new()
    {
        Host = "127.0.0.1", Port = at ?? port, User = SshServer.User, Password = new SecretString(server.Password),
        UserPrompt = "login: ", PasswordPrompt = "Password: ", FixedCellCount = new CellCount(80, 24)
    };

    // Logs in and runs a command in the shell.
    private static async Task<Session> LogInAsync(XtermTelnet view)
    {
        var session = new Session(view);
        await session.Connected;
        await session.ShowsAsync("\n$");
        view.SendText("echo logged''in\r");
        await session.ShowsAsync("loggedin");
        return session;
    }

    [Fact]
    public async Task LogsInAtPromptsWithTerminalTypeAndWindowSize()
    {
        var view = NewView();
        view.TerminalType = "vt220";
        view.FixedCellCount = new CellCount(90, 30);
        using var session = await LogInAsync(view);

        view.SendText("echo $TERM; stty size\r");
        await session.ShowsAsync("vt220");
        await session.ShowsAsync("30 90");

        view.FixedCellCount = new CellCount(100, 35);
        view.SendText("sleep 1; stty size\r");
        await session.ShowsAsync("35 100");

        view.SendText("exit\r");
        await session.Disconnected;
        Assert.Equal(ConnectionState.Disconnected, view.State);
        Assert.Equal(CompletionCode.SUCCESS, view.DisconnectionReason);
    }

    [Fact]
    public async Task LogsInThroughSocks()
    {
        var view = NewView();
        view.ProxyType = ProxyType.PROXY_TYPE_SOCKS5;
        view.ProxyHost = "127.0.0.1";
        view.ProxyPort = proxies.SocksPort;
        view.ProxyUser = ProxyServers.SocksUser;
        view.ProxyPassword = new SecretString(proxies.Password);
        using var session = await LogInAsync(view);
    }

    // A telnet proxy: takes a line "connect <host> <port>", then relays to that server.
    private sealed class TelnetProxy : IDisposable
    {
        private readonly TcpListener listener = new(IPAddress.Loopback, 0);
        public readonly List<string> Lines = new();

        public TelnetProxy()
        {
            listener.Start();
            _ = AcceptLoopAsync();
        }

        public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;

        private async Task AcceptLoopAsync()
        {
            while (true)
            {
                var client = await listener.AcceptTcpClientAsync();
                _ = Task.Run(async () =>
                {
                    using (client)
                    {
                        var stream = client.GetStream();
                        var line = new StringBuilder();
                        var one = new byte[1];
                        while (await stream.ReadAsync(one) == 1 && one[0] != '\n')
                        {
                            line.Append((char)one[0]);
                        }

                        lock (Lines)
                            Lines.Add(line.ToString().TrimEnd('\r'));
                        var words = line.ToString().Split(' ', StringSplitOptions.TrimEntries);
                        if (words.Length != 3 || words[0] != "connect")
                        {
                            return;
                        }

                        using var target = new TcpClient(words[1], int.Parse(words[2]));
                        var server = target.GetStream();
                        await Task.WhenAny(stream.CopyToAsync(server), server.CopyToAsync(stream));
                    }
                });
            }
        }

        public void Dispose() => listener.Stop();
    }

    [Fact]
    public async Task LogsInThroughTelnetProxyWithDefaultAndOwnConnectText()
    {
        using var proxy = new TelnetProxy();
        foreach (var text in new[] { null, "connect %h %p\r\n" })
        {
            var view = NewView();
            view.ProxyType = ProxyType.PROXY_TYPE_TELNET;
            view.ProxyHost = "127.0.0.1";
            view.ProxyPort = proxy.Port;
            view.ProxyConnectCommand = text;
            using var session = await LogInAsync(view);
        }

        Assert.Equal(new[] { $"connect 127.0.0.1 {port}", $"connect 127.0.0.1 {port}" }, proxy.Lines);
    }

    // A server that neither takes NEW-ENVIRON nor shows a user prompt: the user name cannot be given, the session ends
    // in permission denied and the client closes the connection.
    [Fact]
    public async Task UserWithoutPromptOrNewEnvironmentEndsInPermissionDenied()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        try
        {
            var view = new XtermTelnet { Host = "127.0.0.1", Port = ((IPEndPoint)listener.LocalEndpoint).Port, User = "someone",
                FixedCellCount = new CellCount(80, 24) };
            using var session = new Session(view);
            using var peer = await listener.AcceptTcpClientAsync().WaitAsync(Wait);
            var stream = peer.GetStream();
            await stream.WriteAsync("hello\r\n"u8.ToArray());
            await session.Disconnected;
            Assert.Equal(CompletionCode.FAIL_PERMISSION_DENIED, view.DisconnectionReason);
            var buffer = new byte[256];
            while (await stream.ReadAsync(buffer).AsTask().WaitAsync(Wait) > 0)
            {
            }
        }
        finally
        {
            listener.Stop();
        }
    }

    [Fact]
    public async Task ClosedPortEndsInRefusal()
    {
        using var session = new Session(NewView(ProxyServers.FreePort()));
        await session.Disconnected;
        Assert.Equal(ConnectionState.Disconnected, session.View.State);
        Assert.Contains("refused", DaldevelProtocolsHelper.StringFromError(session.View.DisconnectionReason));
    }
}
