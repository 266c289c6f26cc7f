using System.Collections.Concurrent;
using System.Diagnostics;
using System.Net;
using System.Text.RegularExpressions;
using Xunit;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.Sparkle;
using IntegrationStandIns;

namespace Daldevel.RemoteDesktopManager.Tests;

// An appcast server on 127.0.0.1: /rdm/appcast.xml lists the versions given; /bad/appcast.xml has no channel.
internal sealed class AppcastServer : StandInServer
{
    private readonly string feed;

    public AppcastServer(params Version[] versions)
    {
        string items = string.Concat(versions.Select(v =>
            $"<item><title>{v}</title><enclosure url=\"{Uri}/rdm/{v}.dmg\" sparkle:version=\"{v}\" type=\"application/octet-stream\"/></item>"));
        feed = "<?xml version=\"1.0\" encoding=\"utf-8\"?><rss version=\"2.0\" xmlns:sparkle=\"http://www.andymatuschak.org/xml-namespaces/sparkle\">"
            + $"<channel><title>Updates</title>{items}</channel></rss>";
        Start();
    }

    public string Repository(string folder) => $"{Uri}/{folder}/products.htm";

    protected override void Handle(HttpListenerRequest request, string body, HttpListenerResponse response)
    {
        switch (request.Url!.AbsolutePath)
        {
            case "/rdm/appcast.xml":
                Send(response, 200, "application/rss+xml", feed);
                break;
            case "/bad/appcast.xml":
                Send(response, 200, "application/rss+xml", "<?xml version=\"1.0\"?><rss version=\"2.0\"><title>no channel</title></rss>");
                break;
            default:
                Send(response, 404, "text/plain", "");
                break;
        }
    }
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

    [Fact]
    public void TheStartChecksTheFeedOfTheOptionsAndShowsTheTrialNotice()
    {
        string folder = Path.Combine(Path.GetTempPath(), "rdm-update-" + Guid.NewGuid().ToString("N"));
        Version current = typeof(Program).Assembly.GetName().Version!, next = new(current.Major, current.Minor + 1, 0, 0);
        using var server = new AppcastServer(current);
        using var newer = new AppcastServer(next);
        // The updater reads the feed of the options: the console tells that none is newer, then the newer version.
        string[] repositories = { server.Repository("rdm"), newer.Repository("rdm") };
        string[] expected = { "", $"Sparkle: {current} is the newest version", $"Sparkle: version {next} is available" };
        try
        {
            string options = Path.Combine(folder, "RemoteDesktopManager.cfg");
            for (int run = 0; run < 3; run++)
            {
                using Process process = ProgramStartTests.Start(folder);
                var output = new ConcurrentQueue<string?>();
                process.OutputDataReceived += (_, e) => output.Enqueue(e.Data);
                process.BeginOutputReadLine();
                var deadline = DateTime.UtcNow.AddSeconds(60);
                while (!process.HasExited && DateTime.UtcNow < deadline
                    && (ProgramStartTests.Log(folder).Split("Run loop started").Length <= run + 1 || !string.Join('\n', output).Contains(expected[run])))
                {
                    Thread.Sleep(100);
                }
                ProgramStartTests.kill(process.Id, ProgramStartTests.SIGTERM);
                Assert.True(process.WaitForExit(60_000));
                process.WaitForExit();
                Assert.Matches(@"\[Remote Desktop Manager\] .*30.* \[.+\]", string.Join('\n', output));
                Assert.Contains(expected[run], string.Join('\n', output));
                if (run < 2)
                {
                    File.WriteAllText(options, Regex.Replace(File.ReadAllText(options), "<UpdateRepositoryUri>[^<]*</UpdateRepositoryUri>",
                        $"<UpdateRepositoryUri>{repositories[run]}</UpdateRepositoryUri>"));
                }
            }
        }
        finally
        {
            Directory.Delete(folder, true);
        }
    }
}
