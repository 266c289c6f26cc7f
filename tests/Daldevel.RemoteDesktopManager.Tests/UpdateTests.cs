using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using Xunit;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.Sparkle;

namespace Daldevel.RemoteDesktopManager.Tests;

// An appcast server on 127.0.0.1: /rdm/appcast.xml lists the versions given; /bad/appcast.xml has no channel.
internal sealed class AppcastServer : IDisposable
{
    private readonly HttpListener listener = new HttpListener();
    private int feedRequests;

    public AppcastServer(params Version[] versions)
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        Port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        string items = string.Concat(versions.Select(v =>
            $"<item><title>{v}</title><enclosure url=\"http://127.0.0.1:{Port}/rdm/{v}.dmg\" sparkle:version=\"{v}\" type=\"application/octet-stream\"/></item>"));
        string feed = "<?xml version=\"1.0\" encoding=\"utf-8\"?><rss version=\"2.0\" xmlns:sparkle=\"http://www.andymatuschak.org/xml-namespaces/sparkle\">"
            + $"<channel><title>Updates</title>{items}</channel></rss>";
        listener.Prefixes.Add($"http://127.0.0.1:{Port}/");
        listener.Start();
        _ = Task.Run(async () =>
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception) when (!listener.IsListening)
                {
                    return;
                }
                string body = context.Request.Url!.AbsolutePath switch
                {
                    "/rdm/appcast.xml" => feed,
                    "/bad/appcast.xml" => "<?xml version=\"1.0\"?><rss version=\"2.0\"><title>no channel</title></rss>",
                    _ => null
                };
                if (context.Request.Url.AbsolutePath == "/rdm/appcast.xml")
                {
                    Interlocked.Increment(ref feedRequests);
                }
                context.Response.StatusCode = body == null ? 404 : 200;
                await context.Response.OutputStream.WriteAsync(System.Text.Encoding.UTF8.GetBytes(body ?? ""));
                context.Response.Close();
            }
        });
    }

    public int Port { get; }

    public int FeedRequests => feedRequests;

    public string Repository(string folder) => $"http://127.0.0.1:{Port}/{folder}/products.htm";

    public void Dispose() => listener.Close();
}

public class UpdateTests
{
    [Fact]
    public void TheFeedOfTheOptionsGivesTheNewVersionAndTheHistoryKeepsTheVersionsRun()
    {
        using var settings = new Settings();
        Version current = ApplicationManager.Version;
        var newer = new Version(current.Major, current.Minor + 1, 0, 0);
        using var server = new AppcastServer(new Version(current.Major, Math.Max(current.Minor - 1, 0), 0, 0), newer);
        OptionManager.Options.UpdateRepositoryUri = server.Repository("rdm");

        Assert.Equal(newer, UpdateManager.CheckForNewVersion());
        Assert.True(UpdateManager.CheckForUpdateInformation());
        UpdateManager.CheckForUpdateAsync();
        Assert.Equal(newer, UpdateManager.NewVersion);
        Assert.Equal(newer, SUUpdater.SharedUpdater.LastFoundVersion);

        // A feed without a channel gives no version, and the check ends.
        OptionManager.Options.UpdateRepositoryUri = server.Repository("bad");
        var check = Task.Run(UpdateManager.CheckForNewVersion);
        Assert.True(check.Wait(TimeSpan.FromSeconds(20)), "the update check did not end");
        Assert.Null(check.Result);
        Assert.False(UpdateManager.CheckForUpdateInformation());

        Assert.Null(UpdateManager.GetUpdateHistory());
        Assert.True(UpdateManager.UpdateHistory());
        Assert.False(UpdateManager.UpdateHistory());
        Assert.Equal(current, Assert.Single(UpdateManager.GetUpdateHistory().Items).Version);
    }

    private const int SIGTERM = 15;

    [DllImport("libc", SetLastError = true)]
    private static extern int kill(int pid, int sig);

    [Fact]
    public void TheStartChecksTheFeedOfTheOptionsAndShowsTheTrialNotice()
    {
        string folder = Path.Combine(Path.GetTempPath(), "rdm-update-" + Guid.NewGuid().ToString("N"));
        using var server = new AppcastServer(new Version(1, 0, 0, 0));
        try
        {
            string options = Path.Combine(folder, "RemoteDesktopManager.cfg");
            for (int run = 0; run < 2; run++)
            {
                var info = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true };
                info.ArgumentList.Add(typeof(Program).Assembly.Location);
                info.ArgumentList.Add("--settings");
                info.ArgumentList.Add(folder);
                info.Environment.Remove("DALDEVEL_SETTINGS_DIR");
                using var process = Process.Start(info)!;
                var output = process.StandardOutput.ReadToEndAsync();
                var deadline = DateTime.UtcNow.AddSeconds(60);
                string log = Path.Combine(folder, "Logs", "RemoteDesktopManager.log");
                while (!process.HasExited && DateTime.UtcNow < deadline
                    && (!File.Exists(log) || File.ReadAllText(log).Split("Run loop started").Length <= run + 1 || run == 1 && server.FeedRequests == 0))
                {
                    Thread.Sleep(100);
                }
                kill(process.Id, SIGTERM);
                Assert.True(process.WaitForExit(60_000));
                Assert.Matches(@"\[Remote Desktop Manager\] .*30.* \[.+\]", output.Result);
                if (run == 0)
                {
                    File.WriteAllText(options, Regex.Replace(File.ReadAllText(options), "<UpdateRepositoryUri>[^<]*</UpdateRepositoryUri>",
                        $"<UpdateRepositoryUri>{server.Repository("rdm")}</UpdateRepositoryUri>"));
                }
            }
            Assert.True(server.FeedRequests > 0);
        }
        finally
        {
            Directory.Delete(folder, true);
        }
    }
}
