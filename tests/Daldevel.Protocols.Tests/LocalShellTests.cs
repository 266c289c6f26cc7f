using System.Diagnostics;
using Xunit;

namespace Daldevel.Protocols.Tests;

// A local shell through the XtermLocal view (LocalTerminal): /bin/sh on a pty of this machine.
public sealed class LocalShellTests
{
    private static readonly TimeSpan Wait = TimeSpan.FromSeconds(20);

    public LocalShellTests() => PumpContext.Init();

    private static async Task ShowsAsync(XtermLocal view, string text)
    {
        var watch = Stopwatch.StartNew();
        while (!view.GetScreenText().Contains(text))
        {
            Assert.True(watch.Elapsed < Wait, $"no \"{text}\" on the screen:\n{view.GetScreenText()}");
            await Task.Delay(50);
        }
    }

    [Fact]
    public async Task ShellRunsCommandResizesAndExits()
    {
        var connected = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        var disconnected = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        var view = new XtermLocal { Shell = "/bin/sh", HomeDirectory = Path.GetTempPath(), FixedCellCount = new CellCount(80, 24) };
        view.Connected += (_, _) => connected.TrySetResult();
        view.Disconnected += (_, _) => disconnected.TrySetResult();
        Assert.True(view.Connect());
        await Task.WhenAny(connected.Task, disconnected.Task).WaitAsync(Wait);
        Assert.True(connected.Task.IsCompleted, $"not connected: {view.DisconnectionReason}");
        Assert.Equal(ConnectionState.Connected, view.State);

        view.SendText("echo out''put; stty size\r");
        await ShowsAsync(view, "output");
        await ShowsAsync(view, "24 80");

        view.FixedCellCount = new CellCount(100, 30);
        view.SendText("stty size\r");
        await ShowsAsync(view, "30 100");

        view.SendText("exit\r");
        await disconnected.Task.WaitAsync(Wait);
        Assert.Equal(ConnectionState.Disconnected, view.State);

        // The pty's descriptor was closed once: a file opened since keeps its own through a collection.
        var path = Path.GetTempFileName();
        using (var file = new FileStream(path, FileMode.Open, FileAccess.Write, FileShare.None, 1))
        {
            GC.Collect();
            GC.WaitForPendingFinalizers();
            file.WriteByte(1);
        }

        Assert.Equal(1, new FileInfo(path).Length);
        File.Delete(path);
    }

    // A shell that can't start, or a home folder that isn't there: the failure on the screen, then the end.
    // Collections run meanwhile: a child forked during one would never get past it.
    [Theory]
    [InlineData("/nonexistent/sh", null)]
    [InlineData("/bin/sh", "/nonexistent")]
    public async Task ShellThatCantStartShowsTheFailureAndDisconnects(string shell, string? home)
    {
        using var collecting = new CancellationTokenSource();
        var collector = new Thread(() =>
        {
            while (!collecting.IsCancellationRequested)
            {
                GC.Collect(0);
            }
        });
        collector.Start();
        try
        {
            var disconnected = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
            var view = new XtermLocal { Shell = shell, HomeDirectory = home ?? Path.GetTempPath(), FixedCellCount = new CellCount(80, 24) };
            view.Disconnected += (_, _) => disconnected.TrySetResult();
            Assert.True(view.Connect());
            await ShowsAsync(view, "FAIL, CAN'T LAUNCH SHELL!");
            await disconnected.Task.WaitAsync(Wait);
            Assert.Equal(ConnectionState.Disconnected, view.State);
        }
        finally
        {
            collecting.Cancel();
            collector.Join();
        }
    }
}
