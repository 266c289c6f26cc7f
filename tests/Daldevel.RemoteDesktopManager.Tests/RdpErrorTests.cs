using Xunit;
using Daldevel.Rdp.Native;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Services;

namespace Daldevel.RemoteDesktopManager.Tests;

public class RdpErrorTests
{
    [Fact]
    public void NamesTheErrorsOfFreeRdpByClass()
    {
        using var settings = new Settings();
        Assert.Equal("AUTHENTICATION_FAILED (0x00020009)", RDPHelper.GetErrorInfo(0x00020009));
        Assert.Equal("LOGOFF_BY_USER (0x0001000C)", RDPHelper.GetErrorInfo(0x0001000C));
        Assert.Equal($"{MsgResources.UnknownError} (0x0002FFF0)", RDPHelper.GetErrorInfo(0x0002FFF0));
        Assert.Equal($"{MsgResources.UnknownError} (0x00000009)", RDPHelper.GetErrorInfo(0x00000009));
        Assert.Equal(NativeRdp.ConnectErrors.WRONG_PASSWORD, RDPHelper.GetConnectError(0x00020015));
        Assert.Equal(unchecked((NativeRdp.ConnectErrors)(-1)), RDPHelper.GetConnectError(0x00020099));
    }

    [Fact]
    public void ARedirectedDriveIsItsNameInBracketsBeforeItsPath()
    {
        Assert.Equal("[Docs]/home/me/Documents", RDPHelper.GenerateRedirectedDriveString("Docs", "/home/me/Documents"));
        Assert.Equal("/tmp", RDPHelper.GenerateRedirectedDriveString("", "/tmp"));
        Assert.Equal(("Docs", "/home/me/Documents"), "[Docs]/home/me/Documents".ExtractRedirectedDriveComponents());
        Assert.Equal(("", "/srv/[x]"), "/srv/[x]".ExtractRedirectedDriveComponents());
        Assert.Equal(("", "[/srv"), "[/srv".ExtractRedirectedDriveComponents());
    }
}
