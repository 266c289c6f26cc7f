using Daldevel.Rdp.Native;
using Xunit;

namespace Daldevel.Rdp.Tests;

[Collection(RdpCollection.Name)]
public class InputTests
{
    private const uint ScancodeCapsLock = 0x3A;
    private const int VkCapital = 0x14;

    private readonly RdpServers servers;

    public InputTests(RdpServers servers)
    {
        this.servers = servers;
    }

    private bool CapsLock => servers.X("xset", "q").Contains("Caps Lock:   on");

    [Fact]
    public void KeyboardAndMouseReachTheDisplay()
    {
        using var session = servers.Client(servers.TlsPort);
        session.AcceptCertificate();
        Assert.True(session.Rdp.Connect());
        Assert.True(session.Pump(() => session.Regions > 0));
        bool capsLock = CapsLock;

        session.Rdp.SendCursorEvent(321, 234, NativeRdp.PTRFLAGS_MOVE);
        Assert.True(session.Pump(() => servers.X("xdotool", "getmouselocation").StartsWith("x:321 y:234"), 5000));

        session.Rdp.SendScanCode(NativeRdp.KBD_FLAGS_DOWN, ScancodeCapsLock);
        session.Rdp.SendScanCode(NativeRdp.KBD_FLAGS_RELEASE, ScancodeCapsLock);
        Assert.True(session.Pump(() => CapsLock != capsLock, 5000));

        session.Rdp.SendVirtualKeyCode(VkCapital, true);
        session.Rdp.SendVirtualKeyCode(VkCapital, false);
        Assert.True(session.Pump(() => CapsLock == capsLock, 5000));
    }
}
