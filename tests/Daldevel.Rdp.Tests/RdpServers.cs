using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using Daldevel.Rdp.Native;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Daldevel.Rdp.Tests;

/// <summary>
/// An Xvfb display on a free display number and two freerdp-shadow-cli3 servers showing it on 127.0.0.1 (free ports):
/// one with TLS and no authentication, one with NLA against a SAM file. All in a temporary folder.
/// </summary>
public sealed class RdpServers : IDisposable
{
    public const string User = "tester";
    public const string Password = "Secret123!";

    private readonly List<Process> processes = new();

    public string Root { get; } = Directory.CreateTempSubdirectory("daldevel-rdp-").FullName;
    public string Display { get; }
    public int TlsPort { get; }
    public int NlaPort { get; }

    public RdpServers()
    {
        try
        {
            // NTLM needs MD4, which OpenSSL 3 has in its legacy provider only; set before FreeRDP loads OpenSSL
            var opensslConf = Path.Combine(Root, "openssl.cnf");
            File.WriteAllText(opensslConf, "openssl_conf = init\n[init]\nproviders = providers\n[providers]\ndefault = on\nlegacy = on\n[on]\nactivate = 1\n");
            Daldevel.Rdp.Environment.Set("OPENSSL_CONF", opensslConf);

            int number = 90 + System.Environment.ProcessId % 400;
            while (File.Exists($"/tmp/.X{number}-lock") || File.Exists($"/tmp/.X11-unix/X{number}"))
            {
                number++;
            }
            Display = $":{number}";
            Start("Xvfb", $"{Display} -screen 0 1024x768x24 -nolisten tcp -noreset", Root);
            Wait(() => Run("xset", $"-display {Display} q", out var status) != null && status == 0, "Xvfb");

            var hash = Run("winpr-hash3", $"-u {User} -p {Password} -f sam").Trim();
            File.WriteAllText(Path.Combine(Root, "SAM"), hash + "\n");

            TlsPort = FreePort();
            do
            {
                NlaPort = FreePort();
            }
            while (NlaPort == TlsPort);

            Start("freerdp-shadow-cli3", $"/bind-address:127.0.0.1 /port:{TlsPort} -auth /sec:tls", Directory.CreateDirectory(Path.Combine(Root, "tls")).FullName, opensslConf);
            Start("freerdp-shadow-cli3", $"/bind-address:127.0.0.1 /port:{NlaPort} /sec:nla /sam-file:{Path.Combine(Root, "SAM")}", Directory.CreateDirectory(Path.Combine(Root, "nla")).FullName, opensslConf);
            Wait(() => Listening(TlsPort) && Listening(NlaPort), "freerdp-shadow-cli3");
        }
        catch
        {
            Dispose();
            throw;
        }
    }

    /// <summary>
    /// A new client of one of the servers, its frame buffer allocated, connection info set.
    /// </summary>
    public Session Client(int port, string user = User, string password = Password, bool nla = false, uint width = 1024, uint height = 768)
    {
        Assert.True(NativeRdp.TryCreate(out var rdp));
        var session = new Session(rdp, width, height);
        rdp.HomePath = Directory.CreateDirectory(Path.Combine(Root, "client-" + Guid.NewGuid().ToString("N"))).FullName;
        rdp.SetConnectionInfo("127.0.0.1", user, password, string.Empty, 32, (uint)port, 0);
        rdp.TlsSecurity = !nla;
        rdp.NlaSecurity = nla;
        rdp.RdpSecurity = false;
        return session;
    }

    public string X(string tool, string arguments) => Run(tool, arguments, ("DISPLAY", Display));

    /// <summary>
    /// Fills the screen with opaque pixels of the color (0xRRGGBB). Xvfb keeps the unused top byte of a pixel as drawn
    /// (0 after xsetroot), and freerdp-shadow-cli3 compares each capture with its opaque copy of the last one: with 0
    /// there, every capture differs and it sends the whole unchanged screen again, some 3,000 tiles a second, more than
    /// a sandboxed session hands on, so that a pointer update waits behind them longer and longer. Opaque pixels it sends once.
    /// </summary>
    public void Fill(uint color)
    {
        var pixels = Enumerable.Repeat(0xFF000000 | color, 1024 * 768).ToArray();
        var pinned = GCHandle.Alloc(pixels, GCHandleType.Pinned);
        var display = XOpenDisplay(Display);
        try
        {
            var screen = XDefaultScreen(display);
            var image = XCreateImage(display, XDefaultVisual(display, screen), (uint)XDefaultDepth(display, screen), 2, 0, pinned.AddrOfPinnedObject(), 1024, 768, 32, 0);
            XPutImage(display, XRootWindow(display, screen), XDefaultGC(display, screen), image, 0, 0, 0, 0, 1024, 768);
            XSync(display, false);
            XFree(image);
        }
        finally
        {
            XCloseDisplay(display);
            pinned.Free();
        }
    }

    public const uint Hand2 = 60, LeftPtr = 68;

    private IntPtr cursorDisplay;

    /// <summary>
    /// Sets the root window's cursor to a shape of the cursor font (not an animated one: each frame of those is a cursor change).
    /// The cursor is made on a connection that stays open until the servers stop: the X server's SECURITY extension refuses
    /// the image of a cursor whose client has gone (BadAccess), so freerdp-shadow-cli3 could not send one set by xsetroot,
    /// which exits at once. The shadow server also reads a cursor change only when the next event comes to its connection,
    /// so a change reaches the clients when the one after it is made.
    /// </summary>
    public void Cursor(uint shape)
    {
        if (cursorDisplay == IntPtr.Zero)
        {
            cursorDisplay = XOpenDisplay(Display);
        }
        var cursor = XCreateFontCursor(cursorDisplay, shape);
        XDefineCursor(cursorDisplay, XRootWindow(cursorDisplay, XDefaultScreen(cursorDisplay)), cursor);
        XFreeCursor(cursorDisplay, cursor);
        XSync(cursorDisplay, false);
    }

    [DllImport("libX11.so.6")]
    private static extern IntPtr XOpenDisplay(string name);

    [DllImport("libX11.so.6")]
    private static extern IntPtr XCreateFontCursor(IntPtr display, uint shape);

    [DllImport("libX11.so.6")]
    private static extern int XDefineCursor(IntPtr display, IntPtr window, IntPtr cursor);

    [DllImport("libX11.so.6")]
    private static extern int XFreeCursor(IntPtr display, IntPtr cursor);

    [DllImport("libX11.so.6")]
    private static extern int XDefaultScreen(IntPtr display);

    [DllImport("libX11.so.6")]
    private static extern IntPtr XDefaultVisual(IntPtr display, int screen);

    [DllImport("libX11.so.6")]
    private static extern int XDefaultDepth(IntPtr display, int screen);

    [DllImport("libX11.so.6")]
    private static extern IntPtr XRootWindow(IntPtr display, int screen);

    [DllImport("libX11.so.6")]
    private static extern IntPtr XDefaultGC(IntPtr display, int screen);

    [DllImport("libX11.so.6")]
    private static extern IntPtr XCreateImage(IntPtr display, IntPtr visual, uint depth, int format, int offset, IntPtr data, uint width, uint height, int pad, int bytesPerLine);

    [DllImport("libX11.so.6")]
    private static extern int XPutImage(IntPtr display, IntPtr drawable, IntPtr gc, IntPtr image, int srcX, int srcY, int destX, int destY, uint width, uint height);

    [DllImport("libX11.so.6")]
    private static extern int XSync(IntPtr display, bool discard);

    [DllImport("libX11.so.6")]
    private static extern int XFree(IntPtr data);

    [DllImport("libX11.so.6")]
    private static extern int XCloseDisplay(IntPtr display);

    public static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    internal static bool Listening(int port)
    {
        try
        {
            using var client = new TcpClient();
            client.Connect(IPAddress.Loopback, port);
            return true;
        }
        catch (SocketException)
        {
            return false;
        }
    }

    private void Start(string file, string arguments, string home, string opensslConf = null)
    {
        var info = new ProcessStartInfo(file, arguments) { RedirectStandardOutput = true, RedirectStandardError = true, WorkingDirectory = home };
        info.Environment["HOME"] = home;
        info.Environment["DISPLAY"] = Display;
        if (opensslConf != null)
        {
            info.Environment["OPENSSL_CONF"] = opensslConf;
        }
        var process = Process.Start(info)!;
        process.OutputDataReceived += (_, e) => Log(e.Data);
        process.ErrorDataReceived += (_, e) => Log(e.Data);
        process.BeginOutputReadLine();
        process.BeginErrorReadLine();
        processes.Add(process);
    }

    private readonly List<string> log = new();

    private void Log(string line)
    {
        lock (log)
        {
            if (line != null && log.Count < 200)
            {
                log.Add(line);
            }
        }
    }

    private static string Run(string file, string arguments, params (string, string)[] environment) => Run(file, arguments, out _, environment);

    private static string Run(string file, string arguments, out int status, params (string, string)[] environment)
    {
        var info = new ProcessStartInfo(file, arguments) { RedirectStandardOutput = true, RedirectStandardError = true };
        foreach (var (name, value) in environment)
        {
            info.Environment[name] = value;
        }
        using var process = Process.Start(info)!;
        var output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        status = process.ExitCode;
        return output;
    }

    private void Wait(Func<bool> ready, string what)
    {
        var end = DateTime.UtcNow.AddSeconds(60);
        while (!ready())
        {
            if (DateTime.UtcNow > end)
            {
                lock (log)
                {
                    var exited = string.Join(", ", processes.Where(x => x.HasExited).Select(x => $"{x.StartInfo.FileName} {x.StartInfo.Arguments} exited {x.ExitCode}"));
                    throw new TimeoutException($"{what} did not start: {exited}\n{string.Join("\n", log)}");
                }
            }
            Thread.Sleep(100);
        }
    }

    [DllImport("libc")]
    private static extern int kill(int pid, int signal);

    public void Dispose()
    {
        if (cursorDisplay != IntPtr.Zero)
        {
            XCloseDisplay(cursorDisplay);
        }
        foreach (var process in processes)
        {
            try
            {
                // SIGTERM, so that Xvfb removes its lock and socket
                kill(process.Id, 15);
                if (!process.WaitForExit(5000))
                {
                    process.Kill();
                }
            }
            catch (InvalidOperationException)
            {
            }
            process.Dispose();
        }

        try
        {
            Directory.Delete(Root, true);
        }
        catch (IOException)
        {
        }
    }
}

[CollectionDefinition(Name)]
public class RdpCollection : ICollectionFixture<RdpServers>
{
    public const string Name = "rdp";
}

/// <summary>
/// A client with its frame buffer, and the event loop run on the test's thread.
/// </summary>
public sealed class Session : IDisposable
{
    public NativeRdp Rdp { get; }
    public IntPtr Buffer { get; private set; }
    public int Width { get; private set; }
    public int Regions;

    public Session(NativeRdp rdp, uint width, uint height)
    {
        Rdp = rdp;
        Width = (int)width;
        Buffer = Marshal.AllocHGlobal((int)(width * height * 4));
        rdp.SetDesktopWidth(width);
        rdp.SetDesktopHeight(height);
        rdp.InitialBuffer = Buffer;
        rdp.OnRegionUpdated += (x, y, w, h) => Interlocked.Increment(ref Regions);
        rdp.OnDesktopSizeChanged += (w, h) =>
        {
            Marshal.FreeHGlobal(Buffer);
            Buffer = Marshal.AllocHGlobal(w * h * 4);
            Width = w;
            return Buffer;
        };
    }

    public void AcceptCertificate() => Rdp.OnVerifyX509Certificate += (certificate, host, port, flags) => true;

    /// <summary>
    /// Runs the event loop until the condition holds (true) or the time is up (false).
    /// </summary>
    public bool Pump(Func<bool> until, int milliseconds = 15000)
    {
        var end = DateTime.UtcNow.AddMilliseconds(milliseconds);
        while (DateTime.UtcNow < end)
        {
            Rdp.WaitForSingleObject();
            Assert.True(Rdp.CheckEventHandles(Buffer), "connection lost");
            if (until())
            {
                return true;
            }
        }
        return false;
    }

    public uint Pixel(int x, int y) => (uint)Marshal.ReadInt32(Buffer, (y * Width + x) * 4);

    public void Dispose()
    {
        Rdp.Disconnect();
        Rdp.Dispose();
        Marshal.FreeHGlobal(Buffer);
    }
}
