using System.Diagnostics;
using System.Net;
using System.Net.Sockets;

namespace Daldevel.RemoteDesktopManager.Tests;

// A MariaDB server (Debian's mariadb-server-core) in a temporary folder, on a free port of 127.0.0.1, root without password.
public sealed class MariaDbServer : IDisposable
{
    private readonly string folder = Path.Combine(Path.GetTempPath(), "rdm-mariadb-" + Guid.NewGuid().ToString("N"));
    private readonly Process process;
    private bool disposed;

    public MariaDbServer()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        Port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();

        string data = Path.Combine(folder, "data");
        Run("mariadb-install-db", "--no-defaults", "--datadir=" + data, "--auth-root-authentication-method=normal", "--user=" + Environment.UserName, "--skip-test-db");
        process = Start("mariadbd", "--no-defaults", "--datadir=" + data, "--socket=" + Path.Combine(folder, "socket"), "--port=" + Port,
            "--bind-address=127.0.0.1", "--user=" + Environment.UserName, "--skip-log-bin", "--pid-file=" + Path.Combine(folder, "pid"));

        var deadline = DateTime.UtcNow.AddSeconds(60);
        while (true)
        {
            try
            {
                using var client = new TcpClient("127.0.0.1", Port);
                return;
            }
            catch (SocketException) when (DateTime.UtcNow < deadline && !process.HasExited)
            {
                Thread.Sleep(200);
            }
        }
    }

    public int Port { get; }

    private static Process Start(string program, params string[] arguments)
    {
        var info = new ProcessStartInfo(program) { RedirectStandardOutput = true, RedirectStandardError = true };
        foreach (string argument in arguments)
        {
            info.ArgumentList.Add(argument);
        }
        var started = Process.Start(info)!;
        started.OutputDataReceived += (_, _) => { };
        started.ErrorDataReceived += (_, _) => { };
        started.BeginOutputReadLine();
        started.BeginErrorReadLine();
        return started;
    }

    private static void Run(string program, params string[] arguments)
    {
        using Process run = Start(program, arguments);
        if (!run.WaitForExit(120_000) || run.ExitCode != 0)
        {
            throw new InvalidOperationException($"{program} failed");
        }
    }

    public void Dispose()
    {
        if (disposed)
        {
            return;
        }
        disposed = true;
        if (!process.HasExited)
        {
            process.Kill();
            process.WaitForExit(30_000);
        }
        process.Dispose();
        Directory.Delete(folder, true);
    }
}
