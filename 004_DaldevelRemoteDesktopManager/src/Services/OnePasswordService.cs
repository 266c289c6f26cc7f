/*
 * Exposes OnePasswordManager through IOnePasswordService. The vault list, keychain retrieval,
 * entry selection and session setup all forward their arguments unchanged to the static manager,
 * with no checks or state here.
 */
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;

using OnePasswordManagement;

using PasswordManagerAccess.OnePassword;

namespace Daldevel.RemoteDesktopManager.Services
{
    public class OnePasswordService : IOnePasswordService
    {
        public string ServiceName => "OnePasswordService";

        public VaultInfo[] Vaults => OnePasswordManager.Vaults;

        /// <summary>
        /// The three GetKeyChain overloads differ in where the unlock details come from: a database
        /// name alone, a name plus a password, or a credentials connection.
        /// </summary>
        public Keychain GetKeyChain(ConnectionEngine engine, string databaseName)
        {
            return OnePasswordManager.GetKeyChain(engine, databaseName);
        }

        public Keychain GetKeyChain(ConnectionEngine engine, string databaseName, string password)
        {
            return OnePasswordManager.GetKeyChain(engine, databaseName, password);
        }

        public Keychain GetKeyChain(ConnectionEngine engine, CredentialsConnection credentialsConnection)
        {
            return OnePasswordManager.GetKeyChain(engine, credentialsConnection);
        }

        /// <summary>
        /// Returns the item the manager selects for the given credentials connection.
        /// </summary>
        public KeychainItem SelectOnePasswordEntry(ConnectionEngine engine, CredentialsConnection credentialConnection)
        {
            return OnePasswordManager.SelectOnePasswordEntry(engine, credentialConnection);
        }

        /// <summary>
        /// The two Initialize overloads differ only in how the account is addressed: by a url
        /// string here, or by an OnePasswordWebEndpoint value in the next overload. The login
        /// method is passed through in both.
        /// </summary>
        public Session Initialize(ConnectionEngine engine, string username, string password, string accountKey, string uuid, string url, RemoteDesktopManager.OnePasswordLoginMethod loginMethod)
        {
            return OnePasswordManager.Initialize(engine, username, password, accountKey, uuid, url, loginMethod);
        }

        public Session Initialize(ConnectionEngine engine, string username, string password, string accountKey, string uuid, RemoteDesktopManager.OnePasswordWebEndpoint endpoint, RemoteDesktopManager.OnePasswordLoginMethod loginMethod)
        {
            return OnePasswordManager.Initialize(engine, username, password, accountKey, uuid, endpoint, loginMethod);
        }
    }
}
