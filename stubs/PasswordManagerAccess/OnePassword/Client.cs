// Stand-in for the PasswordManagerAccess library's 1Password client. The 1Password service can't be reached here: its
// side is the file 1password/<domain>.json under the stand-in's data folder (see Common/ServiceData.cs), with the
// accounts ("accounts": username, password, accountKey, totpSecret, rememberedDevices, vaults) and the service
// accounts ("serviceAccounts": token, vaults). A sign-in checks them as the service would.
using System;
using System.Linq;
using System.Text.Json.Nodes;
using PasswordManagerAccess.Common;
using PasswordManagerAccess.OnePassword.Ui;

namespace PasswordManagerAccess.OnePassword
{
    public enum Region
    {
        Global,
        Europe,
        Canada
    }

    public static class RegionExtensions
    {
        public static string ToDomain(this Region region)
        {
            switch (region)
            {
                case Region.Europe:
                    return "my.1password.eu";
                case Region.Canada:
                    return "my.1password.ca";
                default:
                    return "my.1password.com";
            }
        }
    }

    public class AppInfo
    {
        public string Name { get; set; }

        public string Version { get; set; }
    }

    public class Credentials
    {
        public string Username { get; set; }

        public string Password { get; set; }

        public string AccountKey { get; set; }

        public string DeviceUuid { get; set; }

        public string Domain { get; set; }
    }

    public class ServiceAccount
    {
        public string Token { get; set; }
    }

    public class VaultInfo
    {
        public VaultInfo(string id, string name)
        {
            Id = id;
            Name = name;
        }

        public string Id { get; }

        public string Name { get; }
    }

    public class Session
    {
        internal Session(string domain, JsonArray vaults)
        {
            Domain = domain;
            this.vaults = vaults;
        }

        internal readonly JsonArray vaults;

        public string Domain { get; }
    }

    public static class Client
    {
        public static Session LogIn(Credentials credentials, AppInfo app, IUi ui, ISecureStorage storage)
        {
            string file = FileOf(credentials.Domain);
            JsonObject data = ServiceData.Load(file) ?? throw new BaseException($"Unable to reach {credentials.Domain}");
            JsonObject account = (data["accounts"] as JsonArray)?.OfType<JsonObject>()
                .FirstOrDefault(a => string.Equals(ServiceData.Text(a, "username"), credentials.Username, StringComparison.OrdinalIgnoreCase));

            if (account == null || !ServiceData.SameText(ServiceData.Text(account, "accountKey"), credentials.AccountKey)
                || !ServiceData.SameText(ServiceData.Text(account, "password"), credentials.Password))
                throw new BadCredentialsException("Username, password or account key is not correct");

            ServiceData.CheckSecondFactor(account, storage, () =>
            {
                Passcode passcode = ui.ProvideGoogleAuthPasscode();
                if (passcode == null || ReferenceEquals(passcode, Passcode.Cancel))
                    return null;
                return (passcode.Code, passcode.RememberMe);
            });
            ServiceData.Save(file, data);

            return new Session(credentials.Domain, account["vaults"] as JsonArray);
        }

        public static Session LogIn(ServiceAccount serviceAccount, AppInfo app)
        {
            JsonObject data = ServiceData.Load(FileOf(Region.Global.ToDomain()));
            JsonObject account = (data?["serviceAccounts"] as JsonArray)?.OfType<JsonObject>()
                .FirstOrDefault(a => ServiceData.SameText(ServiceData.Text(a, "token"), serviceAccount.Token));

            if (account == null)
                throw new BadCredentialsException("The service account token is not correct");

            return new Session(Region.Global.ToDomain(), account["vaults"] as JsonArray);
        }

        public static VaultInfo[] ListAllVaults(Session session)
        {
            return (session.vaults ?? new JsonArray()).OfType<JsonObject>()
                .Select(v => new VaultInfo(ServiceData.Text(v, "id"), ServiceData.Text(v, "name")))
                .ToArray();
        }

        private static string FileOf(string domain) => System.IO.Path.Combine("1password", domain + ".json");
    }
}
