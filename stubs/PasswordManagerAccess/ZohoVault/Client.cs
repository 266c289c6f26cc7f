// Stand-in for the PasswordManagerAccess library's Zoho Vault client. The Zoho service can't be reached here: its side
// is the file zohovault/<username>.json under the stand-in's data folder (see Common/ServiceData.cs): password,
// passphrase, totpSecret, rememberedDevices and the vault's "accounts" (id, name, username, password, url, note).
using System;
using System.Linq;
using System.Text.Json.Nodes;
using PasswordManagerAccess.Common;

namespace PasswordManagerAccess.ZohoVault
{
    public static class Ui
    {
        public class Passcode
        {
            public static readonly Passcode Cancel = new Passcode("cancel", false);

            public Passcode(string code, bool rememberMe)
            {
                Code = code;
                RememberMe = rememberMe;
            }

            public string Code { get; }

            public bool RememberMe { get; }
        }

        public interface IUi
        {
            Passcode ProvideGoogleAuthPasscode();
        }
    }

    public class Credentials
    {
        public Credentials(string username, string password, string passphrase)
        {
            Username = username;
            Password = password;
            Passphrase = passphrase;
        }

        public string Username { get; }

        public string Password { get; }

        public string Passphrase { get; }
    }

    public class Settings
    {
        public Settings(bool keepSession)
        {
            KeepSession = keepSession;
        }

        public bool KeepSession { get; }
    }

    public class Account
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public string Username { get; set; }

        public string Password { get; set; }

        public string Url { get; set; }

        public string Note { get; set; }
    }

    public class NoItem
    {
        public string Id { get; set; }
    }

    public class GetItemResult
    {
        private readonly Account account;
        private readonly NoItem noItem;

        internal GetItemResult(Account account, NoItem noItem)
        {
            this.account = account;
            this.noItem = noItem;
        }

        public void Switch(Action<Account> onAccount, Action<NoItem> onNoItem)
        {
            if (account != null)
                onAccount?.Invoke(account);
            else
                onNoItem?.Invoke(noItem);
        }
    }

    public class Vault
    {
        internal Vault(Account[] accounts)
        {
            Accounts = accounts;
        }

        public Account[] Accounts { get; }
    }

    public sealed class Session : IDisposable
    {
        internal Session(JsonObject data)
        {
            this.data = data;
        }

        internal JsonObject data;

        public void Dispose()
        {
            data = null;
        }
    }

    public static class Client
    {
        public static Vault Open(Credentials credentials, Settings settings, Ui.IUi ui, ISecureStorage storage)
        {
            using (Session session = LogIn(credentials, ui, storage))
                return new Vault(Accounts(session).ToArray());
        }

        public static Session LogIn(Credentials credentials, Ui.IUi ui, ISecureStorage storage)
        {
            string file = System.IO.Path.Combine("zohovault", credentials.Username + ".json");
            JsonObject data = ServiceData.Load(file);
            if (data == null || !ServiceData.SameText(ServiceData.Text(data, "password"), credentials.Password))
                throw new BadCredentialsException("Username or password is not correct");

            ServiceData.CheckSecondFactor(data, storage, () =>
            {
                Ui.Passcode passcode = ui.ProvideGoogleAuthPasscode();
                if (passcode == null || ReferenceEquals(passcode, Ui.Passcode.Cancel))
                    return null;
                return (passcode.Code, passcode.RememberMe);
            });
            ServiceData.Save(file, data);

            if (!ServiceData.SameText(ServiceData.Text(data, "passphrase"), credentials.Passphrase))
                throw new BadCredentialsException("Passphrase is not correct");

            return new Session(data);
        }

        public static GetItemResult GetItem(string itemId, Session session)
        {
            Account account = Accounts(session).FirstOrDefault(a => a.Id == itemId);
            return new GetItemResult(account, account == null ? new NoItem { Id = itemId } : null);
        }

        private static System.Collections.Generic.IEnumerable<Account> Accounts(Session session)
        {
            if (session.data == null)
                throw new ObjectDisposedException(nameof(Session));
            return (session.data["accounts"] as JsonArray ?? new JsonArray()).OfType<JsonObject>().Select(a => new Account
            {
                Id = ServiceData.Text(a, "id"),
                Name = ServiceData.Text(a, "name"),
                Username = ServiceData.Text(a, "username"),
                Password = ServiceData.Text(a, "password"),
                Url = ServiceData.Text(a, "url"),
                Note = ServiceData.Text(a, "note")
            });
        }
    }
}
