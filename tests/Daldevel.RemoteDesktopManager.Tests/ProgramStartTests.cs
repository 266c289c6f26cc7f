using Xunit;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text.Json;

namespace Daldevel.RemoteDesktopManager.Tests;

public class ProgramStartTests
{
    internal const int SIGTERM = 15;

    [DllImport("libc", SetLastError = true)]
    internal static extern int kill(int pid, int sig);

    internal static Process Start(string folder)
    {
        var info = new ProcessStartInfo("dotnet") { RedirectStandardError = true, RedirectStandardOutput = true };
        info.ArgumentList.Add(typeof(Program).Assembly.Location);
        info.ArgumentList.Add("--settings");
        info.ArgumentList.Add(folder);
        info.Environment.Remove("DALDEVEL_SETTINGS_DIR");
        return Process.Start(info)!;
    }

    internal static string Log(string folder)
    {
        string file = Path.Combine(folder, "Logs", "RemoteDesktopManager.log");
        return File.Exists(file) ? File.ReadAllText(file) : "";
    }

    // Starts the program, waits for its run loop, asks it to quit as the system does, and returns its exit code.
    private static int RunOnce(string folder)
    {
        using var process = Start(folder);
        int runLoops = Log(folder).Split("Run loop started").Length;
        var deadline = DateTime.UtcNow.AddSeconds(60);
        while (Log(folder).Split("Run loop started").Length == runLoops && !process.HasExited && DateTime.UtcNow < deadline)
        {
            Thread.Sleep(100);
        }
        if (!process.HasExited)
        {
            kill(process.Id, SIGTERM);
        }
        Assert.True(process.WaitForExit(60_000), "the program did not stop");
        return process.ExitCode;
    }

    [Fact]
    public void FirstStartCreatesTheOptionsAndTheSecondReadsThem()
    {
        string folder = Path.Combine(Path.GetTempPath(), "rdm-start-" + Guid.NewGuid().ToString("N"));
        try
        {
            Assert.Equal(0, RunOnce(folder));
            string options = Path.Combine(folder, "RemoteDesktopManager.cfg");
            Assert.True(File.Exists(options));
            string log = Log(folder);
            Assert.Contains("First start: options created", log);
            Assert.Contains("Trial: 30 days remaining", log);
            Assert.Contains("98 entry types registered", log);
            Assert.Contains("Data source created: Local Data Source", log);
            Assert.Contains("Data source Local Data Source (SQLite) open: ready, 0 entries", log);
            Assert.True(File.Exists(Path.Combine(folder, "Connections.db")));
            Assert.Contains("Run loop started", log);
            Assert.Contains("Run loop stopped", log);

            File.WriteAllText(options, File.ReadAllText(options).Replace("</Option>", "  <StartKeyAgentOnApplicationStart>true</StartKeyAgentOnApplicationStart>\n</Option>"));

            Assert.Equal(0, RunOnce(folder));
            log = Log(folder);
            Assert.Contains("Options read from", log);
            Assert.Contains("key agent at start: True", log);
            Assert.Equal(1, log.Split("Data source created").Length - 1);
            Assert.Equal(2, log.Split("Data source Local Data Source (SQLite) open: ready").Length - 1);
            Assert.Equal(2, log.Split("Stopped").Length - 1);
            var installations = log.Split('\n').Where(l => l.Contains("[INFO] Installation ")).Select(l => l[l.IndexOf("Installation")..]).ToArray();
            Assert.Equal(2, installations.Length);
            Assert.Equal(installations[0], installations[1]);
        }
        finally
        {
            Directory.Delete(folder, true);
        }
    }

    [Fact]
    public void AnExpiredTrialStopsTheStartAndWithoutSettingsFolderNothingStarts()
    {
        string folder = Path.Combine(Path.GetTempPath(), "rdm-trial-" + Guid.NewGuid().ToString("N"));
        try
        {
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "NSUserDefaults.json"),
                JsonSerializer.Serialize(new Dictionary<string, string> { ["DaldevelTrialStart"] = DateTime.UtcNow.AddDays(-31).ToString("o") }));
            Assert.Equal(3, RunOnce(folder));
            Assert.Contains("The trial period is over", Log(folder));
            Assert.DoesNotContain("Run loop started", Log(folder));

            // A trial start moved into the future does not extend the trial.
            File.WriteAllText(Path.Combine(folder, "NSUserDefaults.json"),
                JsonSerializer.Serialize(new Dictionary<string, string> { ["DaldevelTrialStart"] = DateTime.UtcNow.AddDays(365).ToString("o") }));
            Assert.Equal(3, RunOnce(folder));

            // Once the options exist, a trial start that is missing ends the trial rather than beginning a new one.
            File.WriteAllText(Path.Combine(folder, "RemoteDesktopManager.cfg"), "<Option />");
            File.WriteAllText(Path.Combine(folder, "NSUserDefaults.json"), "{}");
            Assert.Equal(3, RunOnce(folder));

            var info = new ProcessStartInfo("dotnet") { RedirectStandardError = true };
            info.ArgumentList.Add(typeof(Program).Assembly.Location);
            info.Environment.Remove("DALDEVEL_SETTINGS_DIR");
            using var process = Process.Start(info)!;
            string error = process.StandardError.ReadToEnd();
            process.WaitForExit();
            Assert.Equal(2, process.ExitCode);
            Assert.Contains("settings folder is missing", error);
        }
        finally
        {
            Directory.Delete(folder, true);
        }
    }
}
