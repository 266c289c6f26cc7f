using Xunit;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using IntegrationStandIns;

namespace Daldevel.RemoteDesktopManager.Tests;

public class GoToAssistTests
{
    private static GoToAssistServer Start(Settings settings)
    {
        var server = new GoToAssistServer("YOUR_CONSUMER_KEY", "YOUR_CONSUMER_SECRET", "tech@example.org", "s3cret&pass");
        server.Start();
        OptionManager.Options.GoToAssistApiUrl = server.Uri;
        return server;
    }

    [Fact]
    public void SignsInPicksAMachineOfTheCompanyAndOpensItsSessionThenRefreshesTheToken()
    {
        using var settings = new Settings();
        using var server = Start(settings);
        using var open = new OpenRecorder();
        IReadOnlyList<string> machines = server.AddCompany("c-1", "Acme", 120);
        var entry = Guid.NewGuid();

        string token = GoToAssistHelper.GenerateAccessToken(null, "tech@example.org", "s3cret&pass", "", entry);
        GoToAssistCompany company = Assert.Single(GoToAssistHelper.GetCompanies(token));
        Assert.Equal(("c-1", "Acme"), (company.CompanyId, company.CompanyName));

        GoToAssistHelper.StartSession(null, "tech@example.org", "s3cret&pass", "c-1", GoToAssistOpenSessionModes.StartWithAMachine, "", entry);
        Assert.Equal(2, server.SignIns);
        Assert.Equal(new[] { 0, 50, 100 }, server.MachinePageOffsets);
        Assert.Equal(machines[0], Assert.Single(server.Sessions));
        // two open commands started one after the other, which may record in either order
        Assert.Equal(new[] { server.Uri + "/launch/1", Path.GetTempPath().TrimEnd('/') + "/g2ax_expert_mac_x86.dmg" }.Order(), open.Calls(2).Order());

        // The refresh token kept for the entry signs in again without the sign-in page; a spent one falls back to it.
        string refreshToken = OptionManager.OptionExtension.GoToAssistRefreshTokens.Single(t => t.ConnectionID == entry).RefreshToken;
        GoToAssistHelper.StartSessionWithMachine(null, "tech@example.org", "s3cret&pass", machines[119], refreshToken, entry);
        Assert.Equal(2, server.SignIns);
        Assert.Equal(machines[119], server.Sessions[1]);
        Assert.NotEmpty(GoToAssistHelper.GenerateAccessToken(null, "tech@example.org", "s3cret&pass", refreshToken, entry));
        Assert.Equal(3, server.SignIns);
    }

    [Fact]
    public void MachinePagingEndsOnAnEmptyPageAndAWrongPasswordGivesNoToken()
    {
        using var settings = new Settings();
        using var server = Start(settings);
        server.AddCompany("c-2", "Short", 10, reportedTotal: 75);
        string token = GoToAssistHelper.GenerateAccessToken(null, "tech@example.org", "s3cret&pass");

        Assert.Equal(10, GoToAssistHelper.GetUnnatendedMachines("c-2", token).Count);
        Assert.Equal(new[] { 0, 10 }, server.MachinePageOffsets);
        Assert.Empty(GoToAssistHelper.GetUnnatendedMachines("unknown", token));
        Assert.Contains("No machines found", settings.Log);

        Assert.Equal("", GoToAssistHelper.GenerateAccessToken(null, "tech@example.org", "wrong"));
        Assert.Contains("The GoToAssist sign-in did not end", settings.Log);
    }
}
