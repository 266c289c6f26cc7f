using Daldevel.Rdp.Native;
using Xunit;

namespace Daldevel.Rdp.Tests;

[Collection(RdpCollection.Name)]
public class SessionTests
{
    private readonly RdpServers servers;

    public SessionTests(RdpServers servers)
    {
        this.servers = servers;
    }

    [Fact]
    public void ErrorsEnvironmentSettingsAndLogFile()
    {
        using (var session = servers.Client(RdpServers.FreePort()))
        {
            Assert.False(session.Rdp.Connect());
            var error = session.Rdp.GetLastError();
            Assert.Equal(NativeRdp.ErrorClass.Connect, ErrorInfo.FromErrorCode(error).Class);
            Assert.StartsWith("ERRCONNECT_", NativeRdp.GetLastErrorName(error));
            Assert.NotEmpty(NativeRdp.GetLastErrorString(error));
        }

        Assert.Equal("LOGON_FAILED_BAD_PASSWORD", NativeRdp.GetLogonErrorInfoData(0));
        Assert.Equal("LOGON_MSG_DISCONNECT_REFUSED", NativeRdp.GetLogonErrorInfoType(0xFFFFFFF9));

        Assert.True(NativeRdp.TryCreate(out var first));
        using (first)
        {
            first.SspiKdcUrl = "https://kdc.example.org/KdcProxy";
            first.WinSCardUseSystemSmartCard = true;
            Assert.Equal("https://kdc.example.org/KdcProxy", Environment.Get("SSPI_KDC_URL"));
            Assert.Equal("true", Environment.Get("WINSCARD_USE_SYSTEM_SCARD"));

            // a new session starts from a clean environment
            Assert.True(NativeRdp.TryCreate(out var second));
            using (second)
            {
                Assert.Null(second.SspiKdcUrl);
                Assert.Null(Environment.Get("WINSCARD_USE_SYSTEM_SCARD"));
            }
        }

        var logs = Directory.CreateDirectory(Path.Combine(servers.Root, "logs")).FullName;
        Assert.True(NativeRdp.ConfigureLogFile(NativeRdp.WLOG_INFO, logs, "rdp.log"));
        NativeRdp.WLog_INFO("Daldevel.Rdp.Tests", "written to the log file");
        NativeRdp.WLog_DBG("Daldevel.Rdp.Tests", "below the level");
        var log = File.ReadAllText(Path.Combine(logs, "rdp.log"));
        Assert.Contains("written to the log file", log);
        Assert.DoesNotContain("below the level", log);
    }

    [Fact]
    public void PenTouchMonitorLayoutDrivesAndStaticChannelsReachTheNativeLibrary()
    {
        var share = Directory.CreateDirectory(Path.Combine(servers.Root, "share")).FullName;
        var channels = new List<string>();
        using var session = servers.Client(servers.TlsPort);
        session.AcceptCertificate();
        session.Rdp.OnChannelConnected += channels.Add;
        session.Rdp.RedirectDrive("share", share);
        session.Rdp.CreateVirtualChannels("RDMJump,RDMCmd,RDMLog");
        session.Rdp.SupportDisplayControl = true;

        Assert.True(session.Rdp.Connect());
        Assert.True(session.Pump(() => session.Regions > 0));

        // the drive is a device of the device redirection channel
        Assert.Contains("rdpdr", channels);
        Assert.True(session.Rdp.DeviceRedirection);
        Assert.Equal(1u, session.Rdp.DeviceCount);

        // static channels are open to writes; names never created are refused
        Assert.Equal((uint)ChannelError.Ok, session.Rdp.VirtualChannelWrite("RDMCmd", "hello", 5));
        Assert.Equal((uint)ChannelError.UnknownChannelName, session.Rdp.VirtualChannelWrite("RDMOther", "hello", 5));

        // pens are registered with the native client
        Assert.True(session.Rdp.RegisterPen(NativeRdp.PenEventType.HasPressure, 7, 1024));
        Assert.True(session.Rdp.IsPen(7));
        Assert.False(session.Rdp.IsPen(8));

        // without the input channel the native client turns touch into mouse input
        session.Rdp.HandleTouch(Input.TouchEventType.Down, 1, 0, 111, 99);
        session.Rdp.HandleTouch(Input.TouchEventType.Up, 1, 0, 111, 99);
        Assert.True(session.Pump(() => servers.X("xdotool", "getmouselocation").StartsWith("x:111 y:99"), 5000));

        // the shadow server offers no display control channel, so a layout has nowhere to go
        Assert.DoesNotContain("disp", channels);
        Assert.False(session.Rdp.SendMonitorLayout(800, 600));
    }
}
