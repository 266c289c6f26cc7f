using System.Collections.Concurrent;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Daldevel.Protocols;

namespace Daldevel.Protocols.Tests;

// Runs posted callbacks one at a time, in order, on its own thread, as a UI thread does.
public sealed class PumpContext : SynchronizationContext
{
    private static readonly object initLock = new();
    private static bool initialized;
    private static PumpContext? instance;
    private readonly BlockingCollection<(SendOrPostCallback, object?)> queue = new();

    private PumpContext()
    {
        new Thread(() =>
        {
            foreach (var (callback, state) in queue.GetConsumingEnumerable())
            {
                callback(state);
            }
        }) { IsBackground = true }.Start();
    }

    public override void Post(SendOrPostCallback d, object? state) => queue.Add((d, state));

    // DaldevelProtocols takes the context once, for every test.
    public static void Init()
    {
        lock (initLock)
        {
            if (initialized)
            {
                return;
            }

            var previous = Current;
            SetSynchronizationContext(instance = new PumpContext());
            DaldevelProtocols.Initialize();
            SetSynchronizationContext(previous);
            initialized = true;
        }
    }

    // Runs the call on the pump thread, as the program calls a view from its UI thread, so a view's own state is
    // set before its callbacks run.
    public static T Invoke<T>(Func<T> call)
    {
        var result = new TaskCompletionSource<T>();
        instance!.Post(_ => result.SetResult(call()), null);
        return result.Task.Result;
    }
}

// A loopback server that speaks first (a banner line, as FTP and SSH servers do), then echoes.
public sealed class BannerServer : IDisposable
{
    public const string Banner = "220 ready";
    private readonly TcpListener listener = new(IPAddress.Loopback, 0);

    public BannerServer()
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
                    await stream.WriteAsync(Encoding.ASCII.GetBytes(Banner + "\r\n"));
                    await stream.CopyToAsync(stream);
                }
            });
        }
    }

    public void Dispose() => listener.Stop();
}

// dante-server (SOCKS4, SOCKS4a, SOCKS5 with no authentication or a system user's password) and tinyproxy (HTTP
// CONNECT with Basic authentication), on 127.0.0.1 with their configuration in a temporary folder.
public sealed class ProxyServers : IDisposable
{
    public const string SocksUser = "dldsocks";
    public const string HttpUser = "dldhttp";
    public readonly string Password = "pw" + Guid.NewGuid().ToString("N")[..12];
    public int SocksPort { get; }
    public int HttpPort { get; }
    public BannerServer Target { get; } = new();

    private readonly string folder = Directory.CreateTempSubdirectory("dldproxy").FullName;
    private readonly List<Process> processes = new();

    public ProxyServers()
    {
        if (Run("/usr/bin/id", SocksUser) != 0)
        {
            Run("/usr/sbin/useradd", $"-M -s /usr/sbin/nologin {SocksUser}");
        }

        Run("/bin/sh", $"-c \"echo '{SocksUser}:{Password}' | /usr/sbin/chpasswd\"");

        SocksPort = FreePort();
        File.WriteAllText(Path.Combine(folder, "danted.conf"), $$"""
            logoutput: {{folder}}/danted.log
            internal: 127.0.0.1 port = {{SocksPort}}
            external: 127.0.0.1
            clientmethod: none
            socksmethod: username none
            user.privileged: root
            user.unprivileged: nobody
            client pass {
              from: 127.0.0.1/32 to: 0.0.0.0/0
            }
            socks pass {
              from: 127.0.0.1/32 to: 0.0.0.0/0
            }
            """);
        Start(processes, "/usr/sbin/danted", $"-f {folder}/danted.conf -p {folder}/danted.pid", SocksPort);

        HttpPort = FreePort();
        File.WriteAllText(Path.Combine(folder, "tinyproxy.conf"), $"""
            User nobody
            Group nogroup
            Listen 127.0.0.1
            Port {HttpPort}
            Timeout 30
            BasicAuth {HttpUser} {Password}
            """);
        Start(processes, "/usr/bin/tinyproxy", $"-d -c {folder}/tinyproxy.conf", HttpPort);
    }

    public static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    public static int Run(string file, string arguments)
    {
        using var process = Process.Start(new ProcessStartInfo(file, arguments) { RedirectStandardOutput = true, RedirectStandardError = true })!;
        process.WaitForExit();
        return process.ExitCode;
    }

    // Starts a server process kept in the list and waits for it to listen on the TCP port (0: none).
    public static void Start(List<Process> processes, string file, string arguments, int port)
    {
        var process = Process.Start(new ProcessStartInfo(file, arguments) { RedirectStandardOutput = true, RedirectStandardError = true })!;
        process.OutputDataReceived += (_, _) => { };
        process.ErrorDataReceived += (_, _) => { };
        process.BeginOutputReadLine();
        process.BeginErrorReadLine();
        processes.Add(process);
        if (port != 0 && !Listens(port))
        {
            throw new InvalidOperationException($"{file} does not listen on {port}");
        }
    }

    // The inode of the TCP socket from 127.0.0.1:local to 127.0.0.1:remote, once a descriptor holds it (accepted).
    public static async Task<string> SocketInodeAsync(int local, int remote)
    {
        var watch = Stopwatch.StartNew();
        while (true)
        {
            var inode = File.ReadLines("/proc/net/tcp").Skip(1).Select(l => l.Split(' ', StringSplitOptions.RemoveEmptyEntries))
                .Where(f => f[1] == $"0100007F:{local:X4}" && f[2] == $"0100007F:{remote:X4}").Select(f => f[9]).FirstOrDefault("0");
            if (inode != "0")
                return inode;
            Xunit.Assert.True(watch.Elapsed < TimeSpan.FromSeconds(10), $"no socket from port {local} to {remote}");
            await Task.Delay(50);
        }
    }

    // Waits until no descriptor of this process holds the socket of that inode any more.
    public static async Task AssertClosedAsync(string inode)
    {
        var watch = Stopwatch.StartNew();
        while (Directory.EnumerateFiles("/proc/self/fd").Any(fd =>
               {
                   try { return new FileInfo(fd).LinkTarget == $"socket:[{inode}]"; }
                   catch (IOException) { return false; }
               }))
        {
            Xunit.Assert.True(watch.Elapsed < TimeSpan.FromSeconds(10), $"socket {inode} stays open");
            await Task.Delay(50);
        }
    }

    // Waits up to ten seconds for a server to listen on the port of 127.0.0.1.
    public static bool Listens(int port)
    {
        for (var i = 0; i < 100; i++)
        {
            try
            {
                using var probe = new TcpClient();
                probe.Connect(IPAddress.Loopback, port);
                return true;
            }
            catch (SocketException)
            {
                Thread.Sleep(100);
            }
        }

        return false;
    }

    public void Dispose()
    {
        foreach (var process in processes)
        {
            process.Kill(true);
            process.WaitForExit(TimeSpan.FromSeconds(10)); // bounded, as the sshd fixture's
        }

        Target.Dispose();
        Run("/usr/sbin/userdel", SocksUser);
        Directory.Delete(folder, true);
    }
}
