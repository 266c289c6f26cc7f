using System.Runtime.InteropServices;
using Daldevel.Rdp.Native;
using Daldevel.Rdp.Tests;
using Xunit;

namespace Daldevel.RemoteConnections.Tests;

[Collection(RdpCollection.Name)]
public class SessionTests
{
    private readonly RdpServers servers;

    public SessionTests(RdpServers servers)
    {
        this.servers = servers;
        // the helper process gets the OpenSSL configuration (legacy provider for NTLM) that the servers use
        System.Environment.SetEnvironmentVariable("OPENSSL_CONF", Path.Combine(servers.Root, "openssl.cnf"));
    }

    private RDPSettings Settings(int port, string password = RdpServers.Password, bool nla = false, int width = 1024, int height = 768) => new()
    {
        Host = "127.0.0.1",
        Port = (uint)port,
        Username = RdpServers.User,
        Password = password,
        UseTLS = !nla,
        UseNLA = nla,
        Width = width,
        Height = height,
    };

    private static bool Wait(Func<bool> condition, int milliseconds = 15000)
    {
        var end = DateTime.UtcNow.AddMilliseconds(milliseconds);
        while (!condition())
        {
            if (DateTime.UtcNow > end)
            {
                return false;
            }
            Thread.Sleep(50);
        }
        return true;
    }

    private static uint Pixel(IRDPSession session, int x, int y)
    {
        var buffer = session.GetBuffer();
        return buffer == null || buffer.Handle == 0 ? 0 : (uint)Marshal.ReadInt32(buffer.Handle, (y * session.Width + x) * 4);
    }

    [Fact]
    public void InProcessSessionShowsTheDesktopTakesInputAndDisconnects()
    {
        servers.Fill(0x2A6F3C);
        var regions = 0;
        (int, int) size = default;
        (uint, uint) cursor = default;
        var cursorsSet = 0;
        using var disconnected = new ManualResetEventSlim();

        using var session = new RDPSession();
        session.SetSettings(Settings(servers.TlsPort, width: 800, height: 600));
        session.OnVerifyX509Certificate = (data, host, port, flags) => data.Contains("BEGIN CERTIFICATE") && port == servers.TlsPort ? 1 : 0;
        session.OnRegionUpdated = (x, y, w, h) => Interlocked.Increment(ref regions);
        session.OnDesktopSizeChanged = (w, h) => size = (w, h);
        session.OnNewCursor = (id, data, x, y, w, h, hotX, hotY) => cursor = w * h > 1 ? (w, h) : cursor;
        session.OnSetCursor = id => Interlocked.Increment(ref cursorsSet);
        session.OnDisconnectionCompleted = disconnected.Set;

        var error = session.Connect();
        Assert.True(error == 0, session.GetErrorInfoString(error));
        session.StartUpdateProcess();
        Assert.True(session.Connected);

        // the server gives its own size: the buffer follows it
        Assert.True(Wait(() => regions > 0 && Pixel(session, 1000, 700) == 0xFF2A6F3C));
        Assert.Equal((1024, 768), size);
        Assert.Equal(1024 * 768 * 4, session.GetBuffer().Size);

        session.SendMouseInput(NativeRdp.PTRFLAGS_MOVE, 321, 234);
        Assert.True(Wait(() => servers.X("xdotool", "getmouselocation").StartsWith("x:321 y:234")));

        // another cursor on the display comes as a new pointer, which is then set
        var change = 0;
        Assert.True(Wait(() =>
        {
            servers.Cursor(change++ % 2 == 0 ? RdpServers.Hand2 : RdpServers.LeftPtr);
            Thread.Sleep(300);
            return cursorsSet > 0 && cursor != default;
        }));

        session.Disconnect();
        Assert.True(disconnected.Wait(10000));
        Assert.False(session.Connected);
    }

    [Fact]
    public void SandboxedSessionRunsInTheHelperAndReportsItsDeath()
    {
        servers.Fill(0xC04020);
        var regions = 0;
        var asked = new List<string>();
        string certificate = null;
        using var terminated = new ManualResetEventSlim();

        using var session = new SandboxedRDPSession(null, true, terminated.Set, (output, isError) => { });
        Assert.True(session.Launched);

        // no password stored: the helper asks for one, the answer goes back through the ref strings
        session.SetSettings(Settings(servers.NlaPort, password: string.Empty, nla: true, width: 800, height: 600));
        session.OnAuthentication = (ref string user, ref string password, ref string domain) =>
        {
            asked.Add(user);
            password = RdpServers.Password;
            return true;
        };
        session.OnVerifyX509Certificate = (data, host, port, flags) =>
        {
            certificate = $"{host}:{port}";
            return 1;
        };
        session.OnRegionUpdated = (x, y, w, h) => Interlocked.Increment(ref regions);
        session.OnDesktopSizeChanged = (w, h) => { };
        byte[] cursor = null;
        session.OnNewCursor = (id, data, x, y, w, h, hotX, hotY) =>
        {
            var pixels = new byte[w * h * 4];
            Marshal.Copy((IntPtr)data, pixels, 0, pixels.Length);
            if (w * h > 1)
            {
                cursor = pixels;
            }
        };

        var error = session.Connect();
        Assert.True(error == 0, session.GetErrorInfoString(error));
        session.StartUpdateProcess();
        Assert.Equal(new[] { RdpServers.User }, asked);
        Assert.Equal($"127.0.0.1:{servers.NlaPort}", certificate);
        Assert.True(session.Connected);

        // frames come through shared memory, mapped again at the server's size
        Assert.True(Wait(() => regions > 0 && Pixel(session, 1000, 700) == 0xFFC04020));
        Assert.Equal((1024, 768), (session.Width, session.Height));

        session.SendMouseInput(NativeRdp.PTRFLAGS_MOVE, 123, 45);
        Assert.True(Wait(() => servers.X("xdotool", "getmouselocation").StartsWith("x:123 y:45")));

        // the cursor's pixels come through shared memory named after it
        var change = 0;
        Assert.True(Wait(() =>
        {
            servers.Cursor(change++ % 2 == 0 ? RdpServers.Hand2 : RdpServers.LeftPtr);
            Thread.Sleep(300);
            return cursor != null;
        }));
        Assert.Contains(cursor, b => b != 0);

        var process = (RDPProcess)typeof(SandboxedRDPSession).GetField("process", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(session);
        var helper = (System.Diagnostics.Process)typeof(RDPProcess).GetField("process", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(process);
        helper.Kill();
        Assert.True(terminated.Wait(10000));
        Assert.False(session.Connected);
        File.Delete($"/dev/shm/daldevel-rdp-{process.ID}");
    }

    [Fact]
    public void RefusedConnectionWrongPasswordAndRefusedCertificateGiveTheirErrorCodes()
    {
        // nothing listens: the desktop size is settled (scaled, even width) before the connection fails
        using (var session = new RDPSession())
        {
            var settings = Settings(RdpServers.FreePort(), width: 333, height: 201);
            settings.OptimizeForRetinaDisplays = true;
            settings.ScaleFactor = 1.5;
            session.SetSettings(settings);

            var error = session.Connect();
            Assert.Equal("ERRCONNECT_CONNECT_TRANSPORT_FAILED", NativeRdp.GetLastErrorName((uint)error));
            Assert.Equal(NativeRdp.GetLastErrorString((uint)error), session.GetErrorInfoString(error));
            Assert.Equal((498, 301), (settings.Width, settings.Height));
            Assert.False(session.Connected);
        }

        // stored credentials are not asked for again: the server refuses the wrong password
        using (var session = new RDPSession())
        {
            var asked = false;
            session.SetSettings(Settings(servers.NlaPort, password: "wrong", nla: true));
            session.OnVerifyX509Certificate = (data, host, port, flags) => 1;
            session.OnAuthentication = (ref string user, ref string password, ref string domain) => asked = true;

            var error = session.Connect();
            Assert.Equal("ERRCONNECT_AUTHENTICATION_FAILED", NativeRdp.GetLastErrorName((uint)error));
            Assert.Equal(NativeRdp.GetLastErrorString((uint)error), session.GetErrorInfoString(error));
            Assert.False(asked);
        }

        // with nobody to ask, the server's certificate is refused
        using (var session = new RDPSession())
        {
            session.SetSettings(Settings(servers.TlsPort));
            var error = session.Connect();
            Assert.Equal("ERRCONNECT_TLS_CONNECT_FAILED", NativeRdp.GetLastErrorName((uint)error));
        }
    }

    [Fact]
    public void UnifiedMemorySurfaceOfTheHelperIsLookedUpByItsId()
    {
        servers.Fill(0x3050A0);
        var surfaces = new List<uint>();
        var terminated = false;

        using var session = new SandboxedRDPSession(null, true, () => terminated = true, (output, isError) => { });
        var settings = Settings(servers.TlsPort, width: 800, height: 600);
        settings.UseUnifiedMemory = true;
        session.SetSettings(settings);
        session.OnVerifyX509Certificate = (data, host, port, flags) => 1;
        session.OnDesktopSizeChanged = (w, h) => { };
        session.OnSurfaceCreated = id => surfaces.Add(id);

        Assert.Equal(0, session.Connect());
        session.StartUpdateProcess();

        // the server's size makes a new surface, which the application finds by the id it is given
        Assert.True(Wait(() => surfaces.Count > 0 && Pixel(session, 1000, 700) == 0xFF3050A0));
        Assert.True(session.GetBuffer().SurfaceBacked);
        Assert.Equal(1024 * 768 * 4, session.GetBuffer().Size);

        // a helper that ends after a disconnection has not ended unexpectedly
        session.Disconnect();
        session.Close();
        Assert.False(Wait(() => terminated, 1000));
    }
}
