using Xunit;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Services;

namespace Daldevel.RemoteDesktopManager.Tests;

public class SimpleHelpTests
{
    [Fact]
    public void TheRegisteredAddOnLaunchesTheTechnicianLinkWithTheCredentials()
    {
        using var settings = new Settings();
        using var open = new OpenRecorder();
        var descriptor = ConnectionTypeManager.Descriptors.OfType<AddOnConnectionTypeDescriptor>()
            .Single(d => d.ConnectionSubType == new Guid(SimpleHelpAddOn.ADDON_ID).ToString());
        var addOn = Assert.IsAssignableFrom<BaseSessionAddOnOptional>(descriptor.SessionAddOn);
        Assert.Equal("SimpleHelp", descriptor.Name);

        var entry = new Connection { ConnectionType = ConnectionType.AddOn, Name = "Help desk" };
        string settingsXml = new SimpleHelpConfiguration { TechnicianLink = "https://help.example.org/technician?launch=1" }.ToXml();
        settingsXml = addOn.SetUserName(settingsXml, "tech@corp", entry);
        settingsXml = addOn.SetPassword(settingsXml, "p&w x", entry);
        using (var process = addOn.ConnectExternal(settingsXml))
        {
            Assert.NotNull(process);
            Assert.True(process.WaitForExit(10_000));
        }

        Assert.Equal("https://help.example.org/technician?launch=1&JW_technician=tech%40corp&JW_password=p%26w+x", Assert.Single(open.Calls(1)));
    }
}
