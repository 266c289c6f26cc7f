using Xunit;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Utils;

namespace Daldevel.RemoteDesktopManager.Tests;

public class ResourceTests
{
    [Fact]
    public void ResourceStringsAreFoundByKey()
    {
        Assert.Equal("General", new ResourceName(Resource.UI, "lblGeneral").GetString());
        Assert.Equal("YubiKey", new ResourceName(Resource.Static, "YubiKey").GetString());
        Assert.Null(new ResourceName(Resource.Business, null).GetString());
        Assert.Equal("Cancel", new[] { new ResourceName(Resource.UI, "lblMissing"), new ResourceName(Resource.UI, "lblCancel") }.GetString());
        Assert.Equal("The host is unreachable on port 22.", MsgResources.TheHostIsUnreachableOnPortX.F(22));
    }
}
