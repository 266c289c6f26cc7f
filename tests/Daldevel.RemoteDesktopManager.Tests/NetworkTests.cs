using System.Diagnostics;
using Xunit;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Services;

namespace Daldevel.RemoteDesktopManager.Tests;

public class NetworkTests
{
    private static string Ip(params string[] arguments)
    {
        var info = new ProcessStartInfo("ip") { RedirectStandardOutput = true };
        foreach (string argument in arguments)
            info.ArgumentList.Add(argument);
        using var process = Process.Start(info)!;
        string output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        return output;
    }

    // What iproute2 says: the device of the default route, its first IPv4 address.
    private static (string? Device, string? Address) Primary()
    {
        string[] route = Ip("-4", "route", "show", "default").Split(' ', StringSplitOptions.RemoveEmptyEntries);
        int dev = Array.IndexOf(route, "dev");
        if (dev < 0)
            return (null, null);
        string[] address = Ip("-4", "-o", "addr", "show", "dev", route[dev + 1]).Split(' ', StringSplitOptions.RemoveEmptyEntries);
        int inet = Array.IndexOf(address, "inet");
        return (route[dev + 1], inet < 0 ? null : address[inet + 1].Split('/')[0]);
    }

    [Fact]
    public void TellsThePrimaryInterfaceItsAddressAndWhatCanBeReached()
    {
        using var settings = new Settings();
        var service = new NetworkService();
        var (device, address) = Primary();

        Assert.Equal(device, service.GetPrimaryNetworkInterface());
        Assert.Equal(address, service.GetPrimaryIPv4Address());
        Assert.Equal("127.0.0.1", service.GetIPv4Address("lo"));
        Assert.Null(service.GetIPv4Address("no-such-if0"));
        Assert.Equal(device != null, NetworkHelper.IsInternetConnected);

        var reports = new List<bool>();
        using (INetworkReachabilityObserver observer = service.CreateNetworkReachabilityObserver("localhost", reports.Add))
        {
            Assert.True(observer.IsReachable);
        }
        Assert.Equal(new[] { true }, reports);
    }
}
