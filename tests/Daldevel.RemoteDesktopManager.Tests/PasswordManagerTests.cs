using Xunit;
using System.Text.Json.Nodes;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using OnePasswordManagement;

namespace Daldevel.RemoteDesktopManager.Tests;

public class PasswordManagerTests
{
    private const string Secret = "JBSWY3DPEHPK3PXPJBSWY3DP";

    // The code of the moment, computed by Debian's oathtool.
    internal static string Totp(string secret) => KeyAgentTests.Run("oathtool", "--totp", "-b", secret).Trim();

    // The side of the service that the stand-in client talks to: a file under the settings folder.
    private static void Service(Settings settings, string path, JsonObject data)
    {
        string file = Path.Combine(settings.Folder, "PasswordManagerAccess", path);
        Directory.CreateDirectory(Path.GetDirectoryName(file)!);
        File.WriteAllText(file, data.ToJsonString());
    }

    private static void Type(string lines) => Console.SetIn(new StringReader(lines));

    [Fact]
    public void OnePasswordOpensLocalDataWithItsCachedMasterPasswordAndSignsInRememberingTheDevice()
    {
        using var settings = new Settings();
        TextReader stdin = Console.In;
        try
        {
            string data = Path.Combine(settings.Folder, "Personal.opvault");
            Keychain.Create(data, "master words", new[] { new KeychainItem { Uuid = "A1", Title = "router", Username = "admin", Password = "pw-1" } });
            var entry = new CredentialsConnection { OnePasswordDatabase = data, OnePasswordName = "router" };

            // The master password is asked for once, then kept for the database; the entry is picked by its id.
            Type("master words\nA1\n");
            Assert.Equal("pw-1", OnePasswordManager.SelectOnePasswordEntry(null, entry).Password);
            Assert.True(OnePasswordManager.HasDatabasePassword(data));
            Type("A1\n");
            Assert.Equal("admin", OnePasswordManager.SelectOnePasswordEntry(null, entry).Username);
            Type("B2\n");
            Assert.Null(OnePasswordManager.SelectOnePasswordEntry(null, entry));
            Assert.Null(OnePasswordManager.GetKeyChain(null, data, "not the master words"));

            Service(settings, "1password/team.1password.test.json", new JsonObject
            {
                ["accounts"] = new JsonArray(new JsonObject
                {
                    ["username"] = "ann@example.org", ["password"] = "ann's password", ["accountKey"] = "A3-TEST-KEY", ["totpSecret"] = Secret,
                    ["vaults"] = new JsonArray(new JsonObject { ["id"] = "v1", ["name"] = "Private" }, new JsonObject { ["id"] = "v2", ["name"] = "Shared" })
                }),
                ["serviceAccounts"] = new JsonArray()
            });
            Service(settings, "1password/my.1password.com.json", new JsonObject
            {
                ["accounts"] = new JsonArray(),
                ["serviceAccounts"] = new JsonArray(new JsonObject { ["token"] = "ops_token", ["vaults"] = new JsonArray(new JsonObject { ["id"] = "v9", ["name"] = "Automation" }) })
            });

            // Sign-in with the authenticator's code; the device is remembered, so the next sign-in asks no code.
            Type(Totp(Secret) + " remember\n");
            Assert.NotNull(OnePasswordManager.Initialize(null, "ann@example.org", "ann's password", "A3-TEST-KEY", "device", "https://team.1password.test/", OnePasswordLoginMethod.login));
            Assert.Equal(new[] { "Private", "Shared" }, OnePasswordManager.Vaults.Select(v => v.Name));
            Assert.Single(OptionManager.OptionExtension.OnePasswordWebRememberMeList);
            Type("");
            Assert.NotNull(OnePasswordManager.Initialize(null, "ann@example.org", "ann's password", "A3-TEST-KEY", "device", "team.1password.test", OnePasswordLoginMethod.login));
            Assert.Null(OnePasswordManager.Initialize(null, "ann@example.org", "wrong", "A3-TEST-KEY", "device", "team.1password.test", OnePasswordLoginMethod.login));
            Assert.Equal(2, OnePasswordManager.Vaults.Length);

            Assert.NotNull(OnePasswordManager.Initialize(null, null, "ops_token", null, null, OnePasswordWebEndpoint.US, OnePasswordLoginMethod.serviceAccount));
            Assert.Equal("Automation", Assert.Single(OnePasswordManager.Vaults).Name);
        }
        finally
        {
            Console.SetIn(stdin);
        }
    }

    [Fact]
    public void ZohoVaultOpensListsAndGetsAnAccountWithTheCodeAskedOnce()
    {
        using var settings = new Settings();
        TextReader stdin = Console.In;
        try
        {
            Service(settings, "zohovault/zed@example.org.json", new JsonObject
            {
                ["password"] = "zed's password", ["passphrase"] = "vault phrase", ["totpSecret"] = Secret,
                ["accounts"] = new JsonArray(
                    new JsonObject { ["id"] = "1", ["name"] = "mail", ["username"] = "zed", ["password"] = "mail-secret" },
                    new JsonObject { ["id"] = "2", ["name"] = "database", ["username"] = "sa", ["password"] = "db-secret" })
            });

            Type("");
            Assert.False(ZohoVaultManager.InitializeVault(null, "zed@example.org", "zed's password", "vault phrase"));
            Type(Totp(Secret) + " remember\n");
            Assert.True(ZohoVaultManager.InitializeVault(null, "zed@example.org", "zed's password", "vault phrase"));
            Assert.Equal(new[] { "mail", "database" }, ZohoVaultManager.GetAccounts().Select(a => a.Name));

            Type("");
            Assert.Equal("db-secret", ZohoVaultManager.GetAccount(null, "2", "zed@example.org", "zed's password", "vault phrase").Password);
            Assert.Null(ZohoVaultManager.GetAccount(null, "3", "zed@example.org", "zed's password", "vault phrase"));
            Assert.Null(ZohoVaultManager.GetAccount(null, "1", "zed@example.org", "zed's password", "other phrase"));
        }
        finally
        {
            Console.SetIn(stdin);
        }
    }
}
