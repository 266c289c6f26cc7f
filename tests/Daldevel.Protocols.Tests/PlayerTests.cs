using System.Diagnostics;
using System.Globalization;
using Daldevel.Protocols.Core;
using Xunit;

namespace Daldevel.Protocols.Tests;

// Playback in the XtermPlayer view (Player): of a cast made by Debian's asciinema, and of the recorder's two formats.
public sealed class PlayerTests : IDisposable
{
    private static readonly TimeSpan Wait = TimeSpan.FromSeconds(20);
    private readonly string folder = Directory.CreateTempSubdirectory("dldplay").FullName;

    public PlayerTests() => PumpContext.Init();

    public void Dispose() => Directory.Delete(folder, true);

    private sealed class Playback
    {
        public readonly XtermPlayer View;
        public readonly List<(int, int)> Sizes = new();
        public readonly List<long> Times = new();
        public readonly TaskCompletionSource Connected = new(TaskCreationOptions.RunContinuationsAsynchronously);
        public readonly TaskCompletionSource Disconnected = new(TaskCreationOptions.RunContinuationsAsynchronously);
        public long StoppedAt;
        public TaskCompletionSource Stopped = new(TaskCreationOptions.RunContinuationsAsynchronously);

        public Playback(string path, int maxIdle = 0)
        {
            View = new XtermPlayer { PlaybackPath = path, PlayerMaxIdle = maxIdle };
            View.Connected += (_, _) => Connected.TrySetResult();
            View.Disconnected += (_, _) => Disconnected.TrySetResult();
            View.PlayStopped += (_, _) =>
            {
                StoppedAt = Environment.TickCount64;
                Stopped.TrySetResult();
            };
            View.CurrentPlayTime += (_, time) => Times.Add(time);
            View.PlaySizeChanged += (_, w, h) => Sizes.Add((w, h));
            Assert.True(View.Connect());
        }

        public async Task ShowsAsync(string text, bool shown = true)
        {
            var watch = Stopwatch.StartNew();
            while (View.GetScreenText().Contains(text) != shown)
            {
                Assert.True(watch.Elapsed < Wait, View.GetScreenText());
                await Task.Delay(20);
            }
        }
    }

    [Fact]
    public async Task AsciinemaCastPlaysSeeksAndStops()
    {
        var path = Path.Combine(folder, "rec.cast");
        using (var rec = Process.Start(new ProcessStartInfo("asciinema",
            ["rec", "-q", "-c", "printf 'first \\303\\251\\360\\237\\230\\200\\r\\n'; sleep 0.8; printf 'second\\r\\n'", path])
            { RedirectStandardInput = true, RedirectStandardOutput = true })!)
        {
            rec.WaitForExit();
            Assert.Equal(0, rec.ExitCode);
        }

        // The events' times in the cast: "first", then "second" 0.8 s later (as asciinema read them)
        var times = File.ReadLines(path).Skip(1).Select(x => (long)(decimal.Parse(x[1..x.IndexOf(',')], CultureInfo.InvariantCulture) * 1000)).ToArray();
        var between = (times[0] + times[^1]) / 2;
        var info = XtermPlayer.GetSessionInfo(path);
        Assert.Equal(times[^1], info.TotalTime);
        Assert.Equal((80, 24, 80, 24), (info.InitialSize.W, info.InitialSize.H, info.MaxWidth, info.MaxHeight));

        var playback = new Playback(path);
        await playback.Connected.Task.WaitAsync(Wait);
        Assert.Equal(info.TotalTime, playback.View.PlayerTotalTime);

        playback.View.MoveTo(between);
        await playback.ShowsAsync("first é😀");
        Assert.DoesNotContain("second", playback.View.GetScreenText());

        playback.View.Start();
        await playback.Stopped.Task.WaitAsync(Wait);
        Assert.Contains("second", playback.View.GetScreenText());
        Assert.Equal(info.TotalTime, playback.Times[^1]);

        // Back to before "second", then played for a moment and stopped short of it. The test's thread sleeps between
        // the two, so that the stop comes when it's due, not when the test's busy scheduler runs on.
        playback.View.MoveTo(between);
        await playback.ShowsAsync("second", false);
        Assert.Contains("first", playback.View.GetScreenText());
        playback.View.Start();
        Thread.Sleep(100);
        playback.View.Stop();
        await Task.Delay(1000);
        Assert.DoesNotContain("second", playback.View.GetScreenText());

        // Past the end: played to the end, whose time is the total.
        playback.Stopped = new(TaskCreationOptions.RunContinuationsAsynchronously);
        playback.View.MoveTo(info.TotalTime + 1000);
        playback.View.Start();
        await playback.Stopped.Task.WaitAsync(Wait);
        await Task.Delay(200);
        Assert.Equal(info.TotalTime, playback.Times.Max());

        playback.View.Disconnect();
        await playback.Disconnected.Task.WaitAsync(Wait);
        Assert.Equal(ConnectionState.Disconnected, playback.View.State);

        // Before the first event the screen is empty (the seek has parsed the header once its size is reported)
        var cast = Path.Combine(folder, "ab.cast");
        File.WriteAllText(cast, "{\"version\": 2, \"width\": 40, \"height\": 5, \"timestamp\": 1}\n[1.0, \"o\", \"a\\r\\n\"]\n[2.0, \"o\", \"b\\r\\n\"]\n");
        var ab = new Playback(cast);
        await ab.Connected.Task.WaitAsync(Wait);
        ab.View.MoveTo(500);
        var watch = Stopwatch.StartNew();
        while (ab.Sizes.Count == 0)
        {
            Assert.True(watch.Elapsed < Wait, "no size reported");
            await Task.Delay(20);
        }

        Assert.DoesNotContain("a", ab.View.GetScreenText());
        ab.View.MoveTo(1500);
        await ab.ShowsAsync("a");
        Assert.DoesNotContain("b", ab.View.GetScreenText());
        ab.View.Disconnect();
        await ab.Disconnected.Task.WaitAsync(Wait);

        // Non-ASCII output written as JSON escapes, one of them a surrogate pair
        var escaped = Path.Combine(folder, "u.cast");
        File.WriteAllText(escaped, "{\"version\": 2, \"width\": 40, \"height\": 5}\n[0.5, \"o\", \"caf\\u00e9 \\ud83d\\ude00\\r\\n\"]\n");
        var u = new Playback(escaped);
        await u.Connected.Task.WaitAsync(Wait);
        u.View.MoveTo(1000);
        await u.ShowsAsync("café 😀");
        u.View.Disconnect();
        await u.Disconnected.Task.WaitAsync(Wait);
    }

    // The recorder (job 4) fed as a session feeds it: output, a pause of 1.5 s, a new size, output.
    private string Record(RecordFormat format)
    {
        var path = Path.Combine(folder, $"rec.{format}");
        var upper = new Upper(_ => { });
        upper.SetString(CommonProperty.RECORD_PATH, path);
        upper.SetValue(CommonProperty.RECORD_FORMAT, (long)format);
        var terminal = new Terminal(new TerminalBuffer(), upper);
        terminal.Init();
        terminal.ParseData("\u001b[1mone\u001b[0m\r\n"u8);
        Thread.Sleep(1500);
        terminal.SetSize(100, 30);
        terminal.ParseData("two\r\n"u8);
        terminal.SetServer(null, null);
        return path;
    }

    [Theory]
    [InlineData(RecordFormat.STANDARD)]
    [InlineData(RecordFormat.ASCIINEMA)]
    public async Task RecordingPlaysWithItsSizesWithinTheMaximumIdleTime(RecordFormat format)
    {
        var path = Record(format);
        await RecordingTests.WaitClosedAsync(path);

        var info = XtermPlayer.GetSessionInfo(path);
        Assert.InRange(info.TotalTime, 1500, 2500);
        Assert.Equal((80, 24, 100, 30, 80, 24),
            (info.InitialSize.W, info.InitialSize.H, info.MaxWidth, info.MaxHeight, info.MinWidth, info.MinHeight));

        var playback = new Playback(path, maxIdle: 200);
        await playback.Connected.Task.WaitAsync(Wait);
        // timed from the event itself, not from when the test's busy scheduler runs on
        var started = Environment.TickCount64;
        playback.View.Start();
        await playback.Stopped.Task.WaitAsync(Wait);
        Assert.InRange(playback.StoppedAt - started, 0, 1000);
        await playback.ShowsAsync("two");
        Assert.Contains("one", playback.View.GetScreenText());
        Assert.Equal((100, 30), playback.Sizes[^1]);
        playback.View.Disconnect();
        await playback.Disconnected.Task.WaitAsync(Wait);
    }

    // The protocols example (examples/Protocols) run on the arguments: its exit code and its error output.
    internal static (int, string) Example(params string[] args)
    {
        using var process = Process.Start(new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet",
            [Path.Combine(AppContext.BaseDirectory, "Protocols.Example.dll"), .. args]) { RedirectStandardOutput = true, RedirectStandardError = true })!;
        var output = process.StandardOutput.ReadToEndAsync();
        var error = process.StandardError.ReadToEnd();
        process.WaitForExit();
        return (process.ExitCode, error);
    }

    [Fact]
    public async Task CorruptRecordingsEndInFileCorrupted()
    {
        var binary = Path.Combine(folder, "bad.rec");
        File.WriteAllBytes(binary, [0, 0, 0, 0, 2, 0, 4, 0, 80, 0, 24, 0, 5, 0, 0, 0, 0, 0, 200, 0, 1]);
        var cast = Path.Combine(folder, "bad.cast");
        File.WriteAllText(cast, "{\"version\": 2, \"width\": 80, \"height\": 24}\n[0.5, \"o\", \"x\"]\n\"no event\"\n");

        var e = Assert.Throws<FailException>(() => XtermPlayer.GetSessionInfo(binary));
        Assert.Equal((int)CompletionCode.FAIL_FILE_CORRUPTED, e.HResult);
        Assert.Throws<FailException>(() => XtermPlayer.GetSessionInfo(cast));
        Assert.Equal((1, "failed: " + e.Message + "\n"), Example("play", "--info", binary));

        foreach (var path in new[] { binary, cast })
        {
            var playback = new Playback(path);
            await playback.Disconnected.Task.WaitAsync(Wait);
            Assert.False(playback.Connected.Task.IsCompleted);
            Assert.Equal(CompletionCode.FAIL_FILE_CORRUPTED, playback.View.DisconnectionReason);
        }
    }
}
