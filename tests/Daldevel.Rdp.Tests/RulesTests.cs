using Daldevel.Rdp.Native;
using Xunit;

namespace Daldevel.Rdp.Tests;

public class RulesTests
{
    [Theory]
    [InlineData(@"corp\john", "", CredentialParsingBehaviour.Simulate, "CORP", "john")]
    [InlineData(@"AzureAD\john@corp.org", "", CredentialParsingBehaviour.Simulate, "", "john@corp.org")]
    [InlineData(@".\AzureAD\john", "", CredentialParsingBehaviour.Simulate, "", @".\AzureAD\john")]
    [InlineData("john@corp.org", "", CredentialParsingBehaviour.Simulate, "", "john@corp.org")]
    [InlineData(@"corp\john", "", CredentialParsingBehaviour.AsIs, "", @"corp\john")]
    [InlineData(@"corp\john", "given", CredentialParsingBehaviour.Simulate, "given", @"corp\john")]
    public void CredentialsAreSplitAsMstscDoes(string user, string domain, CredentialParsingBehaviour behaviour, string expectedDomain, string expectedUser)
    {
        var credentials = Credentials.Parse(user, domain, behaviour);

        Assert.Equal((expectedDomain, expectedUser), (credentials.Domain, credentials.Username));
    }

    [Fact]
    public void LocalAccountsTakeTheMachineNameAndLogsSeeMaskedNames()
    {
        Assert.Equal(System.Environment.MachineName.ToUpper(), Credentials.Parse(@".\john", "", CredentialParsingBehaviour.Simulate).Domain);
        Assert.Equal(@"C***\j***.d**@c***.o**", Credentials.Mask(@"CORP\john.doe@corp.org"));
    }

    [Fact]
    public void AuthenticationPackagesReadAndWriteTheSettingsList()
    {
        Assert.True(NativeRdp.TryCreate(out var rdp));
        using (rdp)
        {
            Assert.Equal(SspiSettings.AuthPackage.AllKnown, rdp.SspiAuthPackage);

            rdp.SspiAuthPackage = SspiSettings.AuthPackage.NTLM | SspiSettings.AuthPackage.U2U;
            Assert.Equal("ntlm,!kerberos,u2u", rdp.AuthenticationPackageList);

            rdp.AuthenticationPackageList = "none, Kerberos, fido";
            Assert.Equal(SspiSettings.AuthPackage.Kerberos, rdp.SspiAuthPackage);

            rdp.AuthenticationPackageList = "!ntlm";
            Assert.Equal(SspiSettings.AuthPackage.Kerberos | SspiSettings.AuthPackage.U2U, rdp.SspiAuthPackage);
        }
    }

    [Fact]
    public void SettingsThatDependOnOthersFollowThem()
    {
        Assert.True(NativeRdp.TryCreate(out var rdp));
        using (rdp)
        {
            rdp.HomePath = "/home/someone";
            Assert.Equal("/home/someone/.freerdp", rdp.ConfigPath);

            Assert.False(rdp.PasswordIsSmartcardPin);
            rdp.SmartcardLogon = true;
            Assert.True(rdp.RedirectSmartCards && rdp.DeviceRedirection && rdp.PasswordIsSmartcardPin);

            rdp.SmartcardLogon = false;
            Assert.True(rdp.RedirectSmartCards);
        }
    }

    [Fact]
    public void EnvironmentSettingsKeepOnlyWhatTheyCanRead()
    {
        Assert.True(NativeRdp.TryCreate(out var rdp));
        using (rdp)
        {
            Environment.Set("WINSCARD_USE_SYSTEM_SCARD", "yes");
            Assert.False(rdp.WinSCardUseSystemSmartCard);

            Environment.Set("WINSCARD_USE_SYSTEM_SCARD", " TRUE ");
            Assert.True(rdp.WinSCardUseSystemSmartCard);

            rdp.WinSCardUseSystemSmartCard = null;
            Assert.Null(Environment.Get("WINSCARD_USE_SYSTEM_SCARD"));

            rdp.SspiLogPath = "/tmp/sspi.log";
            rdp.SspiLogPath = string.Empty;
            Assert.Null(rdp.SspiLogPath);
        }
    }
}
