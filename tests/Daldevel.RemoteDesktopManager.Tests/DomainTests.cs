using Xunit;
using Daldevel.RemoteDesktopManager.Services;

namespace Daldevel.RemoteDesktopManager.Tests;

public class DomainTests
{
    [Fact]
    public void SplitsEnsuresAndTrimsTheDomainOfAUserName()
    {
        using var settings = new Settings();
        var service = new DomainService();

        Assert.True(service.SplitDomainAndUserName(@"CORP\alice", out string user, out string domain));
        Assert.Equal(("alice", "CORP"), (user, domain));
        Assert.True(service.SplitDomainAndUserName("bob@corp.example.org", out user, out domain));
        Assert.Equal(("bob", "corp.example.org"), (user, domain));
        Assert.False(service.SplitDomainAndUserName("carol", out user, out domain));
        Assert.Equal(("carol", ""), (user, domain));
        Assert.False(service.ContainsDomain(@"\dave"));

        Assert.Equal(@"CORP\carol", service.EnsureDomain("carol", "CORP"));
        Assert.Equal("bob@corp.example.org", service.EnsureDomain("bob@corp.example.org", "CORP"));
        Assert.Equal("alice", service.TrimDomain(@"CORP\alice"));
        Assert.Equal("corp.example.org", service.GetDomain("bob@corp.example.org"));

        Assert.Equal("root", service.GetUserFullName("", "root"));
        Assert.Equal("root", service.GetUserFullName("CORP", @"CORP\root"));
        Assert.Equal("", service.GetUserFullName("", "no-such-user-here"));
    }
}
