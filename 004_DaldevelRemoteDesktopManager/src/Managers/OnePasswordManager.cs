/*
 * Opens password vaults for connections, either as local keychains built from a database name and
 * a master password, or as online sessions signed in with user credentials or a service token.
 * Master passwords typed at a prompt are kept per database name in a static in-memory cache, which
 * GetKeyChain reads before prompting and fills afterwards. Online sign-in goes through
 * Client.LogIn, which calls back into OnePasswordUI for two-factor codes and into
 * OnePasswordSecureStorage to load and save remembered-device data in an options list. A
 * successful sign-in also replaces the static Vaults list. SelectOnePasswordEntry ties these
 * together: it gets a keychain for a connection, shows a picker and looks up the chosen item.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.Utils;
using System.Text.RegularExpressions;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Properties;
using OnePasswordManagement;
using PasswordManagerAccess.Common;
using PasswordManagerAccess.Duo;
using PasswordManagerAccess.OnePassword;
using PasswordManagerAccess.OnePassword.Ui;
using Daldevel.Resources;
using System.Windows.Forms;

namespace Daldevel.RemoteDesktopManager.Managers
{
    using Client = PasswordManagerAccess.OnePassword.Client;

    public static class OnePasswordManager
    {
        public enum OnePasswordStatus
        {
            Running = 0,
            NotInstalled = 1,
            NotRunning = 2,
            UserAbort = 3,
            WrongVersion = 4

        };

        /// <summary>
        /// Shared key for every value that OnePasswordSecureStorage writes to or reads from the
        /// remember-me list, so stored entries can only be read back with this same key.
        /// </summary>
        static readonly string encryptionKey = "ENCRYPTION_KEY_PLACEHOLDER";

        /// <summary>
        /// Holds the vaults from the last successful Initialize call of either overload; a failed
        /// sign-in leaves the previous list in place.
        /// </summary>
        public static PasswordManagerAccess.OnePassword.VaultInfo[] Vaults { get; set; }

        /// <summary>
        /// Inserts or overwrites the cached password for this exact database name, so the latest
        /// entry always wins. The SecureString reference itself is stored, not a copy.
        /// </summary>
        public static void AddDatabasePassword(string databaseName, SecureString password)
        {
            // if the vault password dialog is used to open a database its saves it
            if (OnePasswordCredentialCache.ContainsKey(databaseName))
            {
                // replace the prior password from the cache with the new one
                OnePasswordCredentialCache[databaseName] = password;
            }
            else
            {
                OnePasswordCredentialCache.Add(databaseName, password);
            }
        }

        /// <summary>
        /// Returns null when nothing is cached, which callers such as GetKeyChain treat as a cue to
        /// prompt.
        /// </summary>
        public static SecureString GetDatabasePassword(string databaseName)
        {
            if (OnePasswordCredentialCache.ContainsKey(databaseName))
            {
                return OnePasswordCredentialCache[databaseName];
            }
            return null;
        }

        /// <summary>
        /// Expands connection variables in the name before opening. Construction failures that
        /// raise ArgumentException are logged and turned into a null result instead of being
        /// thrown.
        /// </summary>
        public static Keychain GetKeyChain(ConnectionEngine engine, string databaseName, string password)
        {
            string expandedName = VariableManager.ExpandVariables(engine, databaseName);

            try
            {
                return new Keychain(expandedName, password);
            }
            catch (ArgumentException ex)
            {
                LogManager.LogSilentError(ex);
                return null;
            }
        }

        /// <summary>
        /// Returns an instance of KeyChain using the database name from 1Password Options
        /// Prompts for password if its not available
        /// </summary>
        public static Keychain GetKeyChain(ConnectionEngine engine, string databaseName)
        {
            // Unlike the other overloads, this one passes databaseName to Keychain and to the
            // cache as given, without expanding variables.
            Keychain keychain;

            if (HasDatabasePassword(databaseName))
            {
                try
                {
                    // The cached SecureString is turned back into a plain string here only because
                    // Keychain takes its password as a string.
                    keychain = new Keychain(databaseName, StringUtils.SecureStringToString(OnePasswordCredentialCache[databaseName]));
                }
                catch (ArgumentException ex)
                {
                    LogManager.LogSilentError(ex);
                    keychain = null;
                }
            }
            else
            {
                Core.ISharePasswordResult sharePasswordResult = UIService.ShowOnePasswordLogin(engine, databaseName);

                // A canceled prompt returns null at once and leaves the cache untouched.
                if (sharePasswordResult.Canceled)
                {
                    return null;
                }

                // The passphrase is cached only after the Keychain is built, so it is not cached
                // when construction throws and null is returned.
                try
                {
                    keychain = new Keychain(databaseName, sharePasswordResult.Passphrase);
                    AddDatabasePassword(databaseName, StringUtils.ToSecureString(sharePasswordResult.Passphrase));
                }
                catch (ArgumentException ex)
                {
                    LogManager.LogSilentError(ex);
                    keychain = null;
                }
            }

            return keychain;
        }

        public static Keychain GetKeyChain(ConnectionEngine engine, CredentialsConnection credentialsConnection)
        {
            if (string.IsNullOrEmpty(credentialsConnection.OnePasswordDatabase))
            {
                //Default database not set
                return null;
            }

            // The password saved on the connection is used only when prompting is not forced and
            // the password is non-empty. Otherwise the call goes to the prompting overload with
            // the expanded database name, which tries the in-memory cache before asking.
            if (credentialsConnection.OnePasswordAlwaysPromptForPassword
                || string.IsNullOrEmpty(credentialsConnection.OnePasswordDatabasePassword))
            {
                return GetKeyChain(engine, VariableManager.ExpandVariables(engine, credentialsConnection.OnePasswordDatabase));
            }

            try
            {
                return new Keychain(VariableManager.ExpandVariables(engine, credentialsConnection.OnePasswordDatabase), credentialsConnection.OnePasswordDatabasePassword);
            }
            catch (ArgumentException ex)
            {
                LogManager.LogSilentError(ex);
                return null;
            }
        }

        /// <summary>
        /// Lookups use the dictionary's default ordinal comparer, so database names that differ
        /// only in case are separate entries.
        /// </summary>
        public static bool HasDatabasePassword(string databaseName)
        {
            return OnePasswordCredentialCache.ContainsKey(databaseName);
        }

        public static PasswordManagerAccess.OnePassword.Session Initialize(ConnectionEngine engine, string username, string password, string accountKey, string uuid, string url, OnePasswordLoginMethod loginMethod)
        {
            // Passes engine by ref, so the helper may replace a null engine before it is handed to
            // OnePasswordUI.
            EngineCurrencyManager.AssertNotNull(ref engine);

            try
            {
                url = Regex.Replace(url, "https://|http://", string.Empty, RegexOptions.IgnoreCase).TrimEnd('/');

                if (string.IsNullOrEmpty(url))
                {
                    return null;
                }

                AppInfo appInfo = new AppInfo()
                {
                    Name = ApplicationManager.ApplicationName,
                    Version = Application.ProductVersion
                };

                PasswordManagerAccess.OnePassword.Session session;

                // Interactive sign-in passes a UI for two-factor prompts and a storage keyed by a
                // hash of username plus domain, so remembered-device data is kept per account and
                // domain. Any other login method is treated as a service-account token held in
                // password.
                if (loginMethod == OnePasswordLoginMethod.login)
                {
                    session = Client.LogIn(new Credentials()
                    {
                        Username = username,
                        Password = password,
                        AccountKey = accountKey,
                        DeviceUuid = uuid,
                        Domain = url
                    }, appInfo, new OnePasswordUI(engine), new OnePasswordSecureStorage(UnsafeEncryptionUtils.CreateSHAHash(username + url)));
                }
                else
                {
                    session = Client.LogIn(new ServiceAccount()
                    {
                        Token = password
                    }, appInfo);
                }

                Vaults = Client.ListAllVaults(session);

                return session;
            }
            catch (Exception e)
            {
                LogManager.LogDebug(e, false, true);
                return null;
            }
        }

        public static PasswordManagerAccess.OnePassword.Session Initialize(ConnectionEngine engine, string username, string password, string accountKey, string uuid, OnePasswordWebEndpoint webEndpoint, OnePasswordLoginMethod loginMethod)
        {
            EngineCurrencyManager.AssertNotNull(ref engine);

            try
            {
                Region region = Region.Global;

                // COM and US both map to the global region. An endpoint value not listed here
                // keeps the Global default set above.
                switch (webEndpoint)
                {
                    case OnePasswordWebEndpoint.COM:
                    case OnePasswordWebEndpoint.US:
                        region = Region.Global;
                        break;
                    case OnePasswordWebEndpoint.CA:
                        region = Region.Canada;
                        break;
                    case OnePasswordWebEndpoint.EU:
                        region = Region.Europe;
                        break;
                }

                // Unlike the URL overload, the domain comes from the region, so it is already
                // host-only and needs no scheme stripping.
                var url = region.ToDomain();


                AppInfo appInfo = new AppInfo()
                {
                    Name = ApplicationManager.ApplicationName,
                    Version = Application.ProductVersion
                };

                PasswordManagerAccess.OnePassword.Session session;

                if (loginMethod == OnePasswordLoginMethod.login)
                {
                    session = Client.LogIn(new Credentials()
                    {
                        Username = username,
                        Password = password,
                        AccountKey = accountKey,
                        DeviceUuid = uuid,
                        Domain = url
                    }, appInfo, new OnePasswordUI(engine), new OnePasswordSecureStorage(UnsafeEncryptionUtils.CreateSHAHash(username + url)));
                }
                else
                {
                    session = Client.LogIn(new ServiceAccount()
                    {
                        Token = password,
                    }, appInfo);
                }

                Vaults = Client.ListAllVaults(session);

                return session;

            }
            catch (Exception e)
            {
                LogManager.LogDebug(e, false, true);
                return null;
            }
        }

        /// <summary>
        /// Static, so cached passwords last for the life of the process and are shared by every
        /// engine and connection.
        /// </summary>
        static readonly Dictionary<string, SecureString> OnePasswordCredentialCache = new Dictionary<string, SecureString>();

        /// <summary>
        /// Persists remember-me data for Client.LogIn in
        /// OptionManager.OptionExtension.OnePasswordWebRememberMeList as entries of the form
        /// identifier|encoded value. The name argument is not used in the lookup, so each
        /// identifier holds one value.
        /// </summary>
        public class OnePasswordSecureStorage : ISecureStorage
        {

            readonly string identifier;

            public OnePasswordSecureStorage(string identifier)
            {
                this.identifier = identifier;
            }

            public string LoadString(string name)
            {
                string token = identifier;

                // Matches entries by prefix and returns the first one that splits into exactly two
                // parts. An entry with extra separators or an empty value is skipped, and null
                // means nothing is stored.
                foreach (string session in OptionManager.OptionExtension.OnePasswordWebRememberMeList)
                {
                    if (session.StartsWith(token))
                    {
                        string[] parts = session.Split(new[] { "|" }, StringSplitOptions.RemoveEmptyEntries);

                        if (parts.Length == 2)
                        {
                            return ObfuscationUtils.Deobfuscate(parts[1], encryptionKey);
                        }
                    }
                }

                return null;
            }

            public void StoreString(string name, string value)
            {
                string token = identifier;

                List<string> sessions = OptionManager.OptionExtension.OnePasswordWebRememberMeList;

                // Scans from the end and overwrites the first entry with a matching prefix in
                // place. A new entry is appended only when none matches, which keeps one entry per
                // identifier.
                for (int i = sessions.Count - 1; i >= 0; i--)
                {
                    if (sessions[i].StartsWith(identifier))
                    {
                        sessions[i] = token + "|" + ObfuscationUtils.Obfuscate(value, encryptionKey);
                        return;
                    }
                }

                sessions.Add(token + "|" + ObfuscationUtils.Obfuscate(value, encryptionKey));
            }
        }

        /// <summary>
        /// Supplies the two-factor callbacks Client.LogIn needs, showing dialogs through UIService
        /// for the engine given at construction.
        /// </summary>
        public class OnePasswordUI : IUi, IDuoUi
        {
            ConnectionEngine engine;

            public OnePasswordUI(ConnectionEngine engine)
            {
                this.engine = engine;
            }

            public Passcode ProvideGoogleAuthPasscode()
            {
                return ProvideTwoFactor(engine, true, PasswordManagerAccessTwoFactorMode.GoogleAuth);
            }

            public Passcode ProvideWebAuthnRememberMe()
            {

                DialogResult result = UIService.ShowYesNoCancelMessage(ImageResources.DashboardOnePasswordLarge, MsgResources.AuthenticationWillContinueUsingWebAuthnDoYouWantToProceed, UIResources.mnuProceed, UIResources.lblProceedAndRememberThisDevice);

                // Yes proceeds without remembering this device, No proceeds and remembers it, and
                // Cancel or any other result aborts with Passcode.Cancel. Both proceed paths send
                // an empty code.
                switch (result)
                {
                    case DialogResult.Yes:
                        return new Passcode(string.Empty, false);
                    case DialogResult.No:
                        return new Passcode(string.Empty, true);
                    default:
                        return Passcode.Cancel;
                }
            }
        
            public DuoChoice ChooseDuoFactor(DuoDevice[] devices)
            {
                Core.IDuo2FAResult result = UIService.ShowPasswordManagerAccessDuo2FA(devices, true, true, false);

                // A null choice is returned to the Duo flow when the user cancels the device and
                // factor picker.
                if (result.Canceled)
                {
                    return null;
                }

                return new DuoChoice(result.DuoDevice, result.DuoFactor, result.Remember);
            }

            public string ProvideDuoPasscode(DuoDevice device)
            {
                return ProvideTwoFactor(engine, false, PasswordManagerAccessTwoFactorMode.Duo)?.Code;
            }

            /// <summary>
            /// Duo status updates are received and ignored, so nothing is shown while Duo waits for
            /// approval.
            /// </summary>
            public void UpdateDuoStatus(DuoStatus status, string text)
            {

            }

            Passcode ProvideTwoFactor(ConnectionEngine engine, bool rememberMeVisible, PasswordManagerAccessTwoFactorMode mode)
            {
                EngineCurrencyManager.AssertNotNull(ref engine);

                Core.IPasscodeResult result = UIService.ShowPasswordManagementTwoFactorLogin(engine, mode, rememberMeVisible);

                // Returns null rather than Passcode.Cancel when the dialog is canceled.
                if (result.Canceled)
                {
                    return null;
                }

                return new Passcode(result.Result, result.Remember);
            }
        }

        public static KeychainItem SelectOnePasswordEntry(ConnectionEngine engine, CredentialsConnection credentialConnection)
        {
            EngineCurrencyManager.AssertNotNull(ref engine);

            Keychain keychain = null;

            // With no database configured, keychain stays null and the check below logs and
            // returns null without showing a picker.
            if (!string.IsNullOrEmpty(credentialConnection.OnePasswordDatabase))
            {
                try
                {
                    keychain = GetKeyChain(engine, credentialConnection);
                }
                catch (ArgumentException ex)
                {
                    // Only an ArgumentException for the folder parameter shows a message. Other
                    // ArgumentExceptions fall through with keychain still null and end at the null
                    // check below.
                    if (ex.ParamName == "folder")
                    {
                        LogManager.LogSilentError(ex);
                        UIService.ShowMessage(MsgResources.UnableToOpenOnePasswordDataFolder);

                        return null;
                    }
                }
                catch (Exception ex)
                {
                    LogManager.LogSilentError(ex);
                    return null;
                }
            }
            
            if (keychain == null)
            {
                LogManager.LogSilentError("Unable to get KeyChain");
                return null;
            }

            string uuid = string.Empty;

            // When the picker is canceled, null is returned without a lookup.
            Core.ISelectOnePasswordEntryResult result = UIService.ShowSelectOnePasswordEntry(engine, credentialConnection);

            if (result.Canceled)
            {
                return null;
            }

            if (!result.Canceled)
            {
                uuid = result.UuId;
            }

            // A failed lookup is logged under the connection's stored entry name and reported to
            // the user as a possibly deleted entry.
            if (!(keychain.TryGetItem(uuid, out KeychainItem item)))
            {
                Logging.LogSilentError("Unable to find credential in 1Password : " + credentialConnection.OnePasswordName);
                UIService.ShowMessage(MsgResources.UnableToLoadOnePasswordEntryHasItBeenDeleted);

                return null;
            }

            return item;
        }
    }
}
