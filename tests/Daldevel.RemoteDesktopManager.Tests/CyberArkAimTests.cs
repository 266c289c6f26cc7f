using Xunit;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Services;
using IntegrationStandIns;

namespace Daldevel.RemoteDesktopManager.Tests;

public class CyberArkAimTests
{
    [Fact]
    public void GetsTheAccountsPasswordOrTheProvidersError()
    {
        using var settings = new Settings();
        using var server = new CyberArkAimServer();
        server.AddAccount("RDM", "Servers", "db-admin", "sa", "db.example.org", "p@ss word&1");
        server.AddAccount("RDM", "Servers", "web-admin", "admin", "web.example.org", "other");
        server.Start();
        var service = new CyberArkAimService();

        CyberArkAimPassword password = service.GetPassword(null, new CyberArkAimParameter { Url = server.Uri + "/", ApplicationID = "RDM", Safe = "Servers", ObjectName = "db-admin" });
        Assert.Null(password.ErrorMessage);
        Assert.Equal(("p@ss word&1", "sa", "db.example.org"), (password.Password, password.UserName, password.Address));
        Assert.Equal("other", service.GetPassword(null, new CyberArkAimParameter { Url = server.Uri, ApplicationID = "RDM", UserName = "admin", Address = "web.example.org" }).Password);

        CyberArkAimPassword missing = service.GetPassword(null, new CyberArkAimParameter { Url = server.Uri, ApplicationID = "RDM", Safe = "Servers", ObjectName = "nothing" });
        Assert.NotNull(missing.ErrorMessage);
        Assert.Equal("APPAP004E", missing.ErrorCode);
        Assert.Null(missing.Password);
    }
}
