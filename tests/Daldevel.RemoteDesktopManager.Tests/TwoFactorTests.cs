using Xunit;
using System.Security.Cryptography;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Managers;
using IntegrationStandIns;

namespace Daldevel.RemoteDesktopManager.Tests;

public class TwoFactorTests
{
    private const string Secret = "GEZDGNBVGY3TQOJQGEZDGNBVGY3TQOJQ";
    private const string PublicId = "cccjgjgkhcbb";
    private const string AesKey = "00112233445566778899aabbccddeeff";
    private const string PrivateId = "0a1b2c3d4e5f";

    private static bool Validate(TwoFactorInfo info, string typed)
    {
        TextReader stdin = Console.In;
        Console.SetIn(new StringReader(typed));
        try
        {
            return TwoFactorManager.Validate(null, info);
        }
        finally
        {
            Console.SetIn(stdin);
        }
    }

    // A one-time password of the Yubikey, made by Debian's ykgenerate (counter, then session use).
    internal static string YubikeyOtp(int counter, int use) =>
        PublicId + KeyAgentTests.Run("ykgenerate", AesKey, PrivateId, counter.ToString("x4"), "1234", "56", use.ToString("x2")).Trim();

    [Fact]
    public void AuthenticatorCodesAreCheckedAgainstTheSecret()
    {
        using var settings = new Settings();
        var info = new TwoFactorInfo { AuthenticationType = TwoFactorAuthenticationType.GoogleAuthenticator, Key = Secret, IsConfigured = true };
        Assert.True(Validate(info, PasswordManagerTests.Totp(Secret) + "\n"));
        Assert.False(Validate(info, PasswordManagerTests.Totp("MFRGGZDFMZTWQ2LK") + "\n"));
        Assert.False(Validate(info, ""));
        Assert.True(Validate(new TwoFactorInfo { AuthenticationType = TwoFactorAuthenticationType.None }, ""));
    }

    [Fact]
    public void DuoAndYubikeyAnswersComeFromTheirServices()
    {
        using var settings = new Settings();
        string yubicoKey = Convert.ToBase64String(RandomNumberGenerator.GetBytes(20));
        using var duo = new DuoAuthServer("api-test.duosecurity.example", "DIWJ8X6AEYOR5OMC6TQ1", "duo secret key");
        using var yubico = new YubicoValidationServer("4711", yubicoKey);
        duo.Start();
        yubico.Start();
        duo.SetUser("ann", true);
        duo.SetUser("bob", false);
        yubico.AddKey(PublicId, PrivateId, AesKey);
        Environment.SetEnvironmentVariable("DALDEVEL_DUO_URL", duo.Uri);
        Environment.SetEnvironmentVariable("DALDEVEL_YUBICO_URL", yubico.VerifyUrl);
        Environment.SetEnvironmentVariable("DALDEVEL_YUBICO_CLIENT_ID", "4711");
        Environment.SetEnvironmentVariable("DALDEVEL_YUBICO_SECRET_KEY", yubicoKey);
        try
        {
            // A data source's Duo settings serve an entry's second factor that names no Duo user of its own.
            var dataSource = new XmlConnectionDataSource
            {
                Name = "Duo", FileName = Path.Combine(settings.Folder, "duo.xml"),
                DuoApiHostname = "API-test.duosecurity.example", DuoIntegrationKey = "DIWJ8X6AEYOR5OMC6TQ1", DuoSecretKey = "duo secret key", DuoUsername = "ann"
            };
            ConnectionManager.SetDataSource(dataSource);
            Assert.True(TwoFactorManager.ValidateDataSourceMode(null, new TwoFactorInfo { AuthenticationType = TwoFactorAuthenticationType.Duo, IsConfigured = true }));
            var bob = new TwoFactorInfo
            {
                AuthenticationType = TwoFactorAuthenticationType.Duo, IsConfigured = true,
                DuoApiHostname = "api-test.duosecurity.example", DuoIntegrationKey = "DIWJ8X6AEYOR5OMC6TQ1", DuoSecretKey = "duo secret key", DuoUsername = "bob"
            };
            Assert.False(Validate(bob, ""));
            bob.DuoUsername = "ann";
            Assert.True(Validate(bob, ""));

            // A Yubikey's password passes; one of another key, or an answer not signed with the client's key, does not.
            var yubikey = new TwoFactorInfo { AuthenticationType = TwoFactorAuthenticationType.Yubikey, Key = PublicId, IsConfigured = true };
            Assert.True(Validate(yubikey, YubikeyOtp(1, 0) + "\n"));
            Assert.False(Validate(yubikey, "cccccccccccb" + YubikeyOtp(2, 0)[12..] + "\n"));
            Environment.SetEnvironmentVariable("DALDEVEL_YUBICO_SECRET_KEY", Convert.ToBase64String(RandomNumberGenerator.GetBytes(20)));
            Assert.False(Validate(yubikey, YubikeyOtp(3, 0) + "\n"));
        }
        finally
        {
            foreach (string name in new[] { "DALDEVEL_DUO_URL", "DALDEVEL_YUBICO_URL", "DALDEVEL_YUBICO_CLIENT_ID", "DALDEVEL_YUBICO_SECRET_KEY" })
                Environment.SetEnvironmentVariable(name, null);
        }
    }
}
