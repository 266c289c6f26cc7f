using System.Diagnostics;
using System.Text;
using Daldevel.Protocols.Core;
using Xunit;

namespace Daldevel.Protocols.Tests;

// Recording an SSH session (XtermSsh against Debian's sshd) through the terminal's recorder: an asciicast file that
// Debian's asciinema prints, and the binary format into memory.
[Collection("ssh")]
public sealed class RecordingTests(SshServer server)
{
    private static readonly TimeSpan Wait = TimeSpan.FromSeconds(30);

    private XtermSsh NewView(string command)
    {
        File.Delete(server.KnownHosts);
        return new XtermSsh
        {
            Host = "127.0.0.1", Port = server.Port, User = SshServer.User, Password = new SecretString(server.Password),
            Timeout = 20, FixedCellCount = new CellCount(80, 24), Command = command
        };
    }

    private static async Task Until(Func<bool> condition, string what)
    {
        var watch = Stopwatch.StartNew();
        while (!condition())
        {
            Assert.True(watch.Elapsed < Wait, what);
            await Task.Delay(50);
        }
    }

    // The recorder holds its file open (and locked) until the session's end has been written.
    internal static Task WaitClosedAsync(string path) => Until(() =>
    {
        try
        {
            using var file = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.None);
            return true;
        }
        catch (IOException)
        {
            return false;
        }
    }, $"{path} stays open");

    // asciinema cat reads /dev/tty, so it runs on a pseudo-terminal (script).
    internal static string AsciinemaCat(string path)
    {
        using var process = Process.Start(new ProcessStartInfo("/usr/bin/script", ["-qec", $"asciinema cat {path}", "/dev/null"])
            { RedirectStandardOutput = true, RedirectStandardInput = true })!;
        var output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        Assert.True(process.ExitCode == 0, output);
        return output;
    }

    [Fact]
    public async Task SessionIsRecordedAsAsciicastFileThatAsciinemaPrints()
    {
        server.Start();
        var path = Path.Combine(server.Folder, "session.cast");
        var disconnected = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        var view = NewView("printf 'r\\303\\251c''orded\\n'; sleep 1; stty size");
        view.RecordFormat = RecordFormat.ASCIINEMA;
        view.RecordPath = path;
        view.Disconnected += (_, _) => disconnected.TrySetResult();
        Assert.True(view.Connect());
        await Until(() => view.GetScreenText().Contains("récorded"), view.GetScreenText());
        view.FixedCellCount = new CellCount(100, 30);
        await disconnected.Task.WaitAsync(Wait);
        Assert.Contains("30 100", view.GetScreenText());
        await WaitClosedAsync(path);

        var lines = File.ReadAllLines(path);
        Assert.StartsWith("{\"version\": 2, \"width\": 80, \"height\": 24}", lines[0]);
        Assert.Contains(lines, l => l.EndsWith(", \"r\", \"100x30\"]"));
        var printed = AsciinemaCat(path);
        Assert.Contains("récorded\r\n", printed);
        Assert.Contains("30 100", printed);
    }

    [Fact]
    public async Task SessionIsRecordedIntoMemoryInTheStandardFormat()
    {
        server.Start();
        var data = new List<byte>();
        var notified = 0;
        var view = NewView("printf 'in mem''ory\\n'");
        view.RecordFormat = RecordFormat.STANDARD;
        view.NewRecordData += (_, _) =>
        {
            notified++;
            lock (data)
                data.AddRange(view.GetRecordData());
        };
        Assert.True(view.Connect());
        await Until(() =>
        {
            lock (data)
                return Encoding.ASCII.GetString(data.ToArray()).Contains("in memory");
        }, "nothing recorded");
        Assert.True(notified > 0);

        // The first chunk gives the size: timer, type SIZE_CHANGE, 4 bytes, 80 and 24.
        byte[] recording;
        lock (data)
            recording = data.ToArray();
        Assert.Equal(new byte[] { 2, 0, 4, 0, 80, 0, 24, 0 }, recording[4..12]);
        var path = Path.Combine(server.Folder, "session.rec");
        File.WriteAllBytes(path, recording);
        var info = XtermPlayer.GetSessionInfo(path);
        Assert.Equal((80, 24), (info.InitialSize.W, info.InitialSize.H));
    }
}
