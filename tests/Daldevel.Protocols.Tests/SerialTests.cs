using System.Diagnostics;
using System.Text;
using Xunit;

namespace Daldevel.Protocols.Tests;

// Serial sessions through the XtermSerial view (SerialClient) over a socat pty pair: the view opens one end, the
// test plays the device on the other.
public sealed class SerialTests : IDisposable
{
    private static readonly TimeSpan Wait = TimeSpan.FromSeconds(20);
    private readonly string folder = Directory.CreateTempSubdirectory("dldserial").FullName;
    private readonly Process socat;
    private TaskCompletionSource connected = new(TaskCreationOptions.RunContinuationsAsynchronously);
    private TaskCompletionSource disconnected = new(TaskCreationOptions.RunContinuationsAsynchronously);

    public SerialTests()
    {
        PumpContext.Init();
        socat = Process.Start(new ProcessStartInfo("/usr/bin/socat",
            $"-d -d pty,raw,echo=0,link={folder}/A pty,raw,echo=0,link={folder}/B") { RedirectStandardError = true })!;
        socat.ErrorDataReceived += (_, _) => { };
        socat.BeginErrorReadLine();
        for (var i = 0; i < 100 && !(File.Exists(LineA) && File.Exists(LineB)); i++)
        {
            Thread.Sleep(50);
        }
    }

    private string LineA => Path.Combine(folder, "A");
    private string LineB => Path.Combine(folder, "B");

    private XtermSerial NewView(string line)
    {
        var view = new XtermSerial { SerialLine = line, FixedCellCount = new CellCount(80, 24) };
        view.Connected += (_, _) => connected.TrySetResult();
        view.Disconnected += (_, _) => disconnected.TrySetResult();
        return view;
    }

    private async Task ConnectsAsync(XtermSerial view)
    {
        Assert.True(PumpContext.Invoke(view.Connect));
        await Task.WhenAny(connected.Task, disconnected.Task).WaitAsync(Wait);
        Assert.True(connected.Task.IsCompleted, $"not connected: {DaldevelProtocolsHelper.StringFromError(view.DisconnectionReason)}");
        Assert.Equal(ConnectionState.Connected, view.State);
    }

    // The device writes a line, which the view shows.
    private static async Task ShowsAsync(XtermSerial view, Stream device, string text)
    {
        await device.WriteAsync(Encoding.ASCII.GetBytes(text + "\r\n"));
        var watch = Stopwatch.StartNew();
        while (!view.GetScreenText().Contains(text))
        {
            Assert.True(watch.Elapsed < Wait, view.GetScreenText());
            await Task.Delay(50);
        }
    }

    private static string Stty(string line)
    {
        using var stty = Process.Start(new ProcessStartInfo("/bin/stty", $"-F {line} -a") { RedirectStandardOutput = true })!;
        var output = stty.StandardOutput.ReadToEnd();
        stty.WaitForExit();
        return output;
    }

    [Fact]
    public async Task LineShowsDataTakesKeysAndFraming()
    {
        var view = NewView(LineA);
        view.BaudRate = 9600;
        view.StopBitCount = 4;
        view.Parity = SerialParity.Odd;
        await ConnectsAsync(view);

        // The line's termios as the port set them. A Linux pty keeps the speed, the stop bits and the odd parity
        // bit, but always reads back cs8 and -parenb, so the data bits can't be seen here.
        var termios = Stty(LineA).Split(new[] { ' ', ';', '\n' }, StringSplitOptions.RemoveEmptyEntries);
        Assert.Contains("9600", termios);
        Assert.Contains("cstopb", termios);
        Assert.Contains("parodd", termios);

        using var device = new FileStream(LineB, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite, 1);
        await ShowsAsync(view, device, "from the device");

        view.SendText("typed\r");
        var received = new StringBuilder();
        var chunk = new byte[64];
        while (!received.ToString().Contains("typed\r"))
        {
            var read = await device.ReadAsync(chunk).AsTask().WaitAsync(Wait);
            received.Append(Encoding.ASCII.GetString(chunk, 0, read));
        }

        view.Disconnect();
        await disconnected.Task.WaitAsync(Wait);
        Assert.Equal(ConnectionState.Disconnected, view.State);

        // The first session let go of the line: what the device writes reaches a new one (with no parity: a pty
        // keeps a half-set parity that the port then refuses).
        view.Parity = SerialParity.None;
        connected = new(TaskCreationOptions.RunContinuationsAsynchronously);
        disconnected = new(TaskCreationOptions.RunContinuationsAsynchronously);
        await ConnectsAsync(view);
        await ShowsAsync(view, device, "second session");
        view.Disconnect();
    }

    [Fact]
    public async Task MissingLineEndsInError()
    {
        var view = NewView(Path.Combine(folder, "none"));
        Assert.True(PumpContext.Invoke(view.Connect));
        await disconnected.Task.WaitAsync(Wait);
        Assert.False(connected.Task.IsCompleted);
        Assert.Contains("none", DaldevelProtocolsHelper.StringFromError(view.DisconnectionReason));
    }

    public void Dispose()
    {
        socat.Kill();
        socat.WaitForExit();
        socat.Dispose();
        Directory.Delete(folder, true);
    }
}
