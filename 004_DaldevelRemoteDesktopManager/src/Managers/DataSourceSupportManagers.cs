using Daldevel.Utils;
using System;
using System.Diagnostics;
using System.Security.Cryptography;
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// The application lock: the application password (its hash) and the second factors in the encryption options, the
    /// system logon flag and Touch ID in the user defaults.
    /// </summary>
    public static class LockManager
    {
        private const string IntegratedFlagKey = "DaldevelLockIntegrated";
        private const string FingerprintKey = "DaldevelLockFingerprint";
        private const string IntegratedValue = "[INTEGRATED]";

        public static string ApplicationPasswordHash
        {
            get => OptionManager.OptionEncryption.Hash;
            set
            {
                OptionManager.OptionEncryption.Hash = value;
                OptionManager.SaveOptionsEncryption();
            }
        }

        public static string GoogleAuthenticatorKey
        {
            get => OptionManager.OptionEncryption.GoogleAuthenticatorKey;
            set
            {
                OptionManager.OptionEncryption.GoogleAuthenticatorKey = value;
                OptionManager.SaveOptionsEncryption();
            }
        }

        public static string Yubikey
        {
            get => OptionManager.OptionEncryption.Yubikey;
            set
            {
                OptionManager.OptionEncryption.Yubikey = value;
                OptionManager.SaveOptionsEncryption();
            }
        }

        public static string DuoAuthenticationAccountName
        {
            get => OptionManager.OptionEncryption.DuoAuthenticationAccountName;
            set
            {
                OptionManager.OptionEncryption.DuoAuthenticationAccountName = value;
                OptionManager.SaveOptionsEncryption();
            }
        }

        public static bool IsLocked { get; set; }

        public static bool ProtectWithFingerprint
        {
            get => Foundation.NSUserDefaults.StandardUserDefaults.BoolForKey(FingerprintKey);
            set => Foundation.NSUserDefaults.StandardUserDefaults.SetString(value ? "true" : "false", FingerprintKey);
        }

        /// <summary>
        /// The application can be locked with its own password only where the system gives no integrated logon.
        /// </summary>
        public static bool CanLockWithApplicationPassword => !string.IsNullOrEmpty(ApplicationPasswordHash);

        public static bool CanLockWithWindowsPassword => IsIntegrated;

        public static bool CanLockWithGoogleAuthenticator => !string.IsNullOrEmpty(GoogleAuthenticatorKey);

        public static bool CanLockWithYubikey => !string.IsNullOrEmpty(Yubikey);

        public static bool CanLockWithDuo => !string.IsNullOrEmpty(DuoAuthenticationAccountName);

        public static bool CanLockApplication => CanLockWithApplicationPassword || CanLockWithWindowsPassword || CanLockWithGoogleAuthenticator
                                                 || CanLockWithYubikey || CanLockWithDuo || ProtectWithFingerprint;

        public static bool IsIntegrated => Foundation.NSUserDefaults.StandardUserDefaults.BoolForKey(IntegratedFlagKey);

        public static void SaveIntegratedFlag()
        {
            Foundation.NSUserDefaults.StandardUserDefaults.SetString("true", IntegratedFlagKey);
        }

        public static void ClearApplicationLogon()
        {
            ApplicationPasswordHash = null;
            Foundation.NSUserDefaults.StandardUserDefaults.RemoveObject(IntegratedFlagKey);
        }

        /// <summary>
        /// Keeps the password's PBKDF2 hash (SHA-256) with its salt and iteration count.
        /// </summary>
        public static void SaveApplicationLogon(string password, int nIterations)
        {
            byte[] salt = RandomNumberGenerator.GetBytes(16);
            byte[] hash = Rfc2898DeriveBytes.Pbkdf2(password, salt, nIterations, HashAlgorithmName.SHA256, 32);
            Foundation.NSUserDefaults.StandardUserDefaults.RemoveObject(IntegratedFlagKey);
            ApplicationPasswordHash = $"{nIterations}:{Convert.ToBase64String(salt)}:{Convert.ToBase64String(hash)}";
        }

        public static bool ValidateApplicationLogon(string password)
        {
            string[] parts = (ApplicationPasswordHash ?? string.Empty).Split(':');
            if (parts.Length != 3 || !int.TryParse(parts[0], out int iterations) || password == null)
            {
                return false;
            }
            byte[] hash = Rfc2898DeriveBytes.Pbkdf2(password, Convert.FromBase64String(parts[1]), iterations, HashAlgorithmName.SHA256, 32);
            return CryptographicOperations.FixedTimeEquals(hash, Convert.FromBase64String(parts[2]));
        }

        /// <summary>
        /// Options encrypted with the application password are read with the key derived from it.
        /// </summary>
        public static void DecryptOptions(string password)
        {
            if (!OptionManager.Options.ApplicationPasswordEncrypt)
            {
                return;
            }
            string[] parts = ApplicationPasswordHash.Split(':');
            UnsafeAdvancedEncryptionManager.Masterkey = Rfc2898DeriveBytes.Pbkdf2(password + "|options", Convert.FromBase64String(parts[1]), int.Parse(parts[0]), HashAlgorithmName.SHA256, 32);
        }

        public static void ExtractLockInfo(out string password)
        {
            password = IsIntegrated ? IntegratedValue : ApplicationPasswordHash;
        }

        public static bool IsIntegratedSecurityPassword(string password) => password == IntegratedValue;

        /// <summary>
        /// The system's own logon dialog can't be had here: a system account is never confirmed.
        /// </summary>
        public static bool ValidateIntegratedSecurity(string userName, string password)
        {
            LogManager.LogInfo($"The system logon of {userName} can't be checked on this machine.");
            return false;
        }

        public static void Lock(bool minimize, bool isAutomatic)
        {
            if (!CanLockApplication)
            {
                return;
            }
            IsLocked = true;
            LogManager.LogInfo(isAutomatic ? "Application locked automatically" : "Application locked");
        }

        public static void DisconnectDataSource(ConnectionEngine engine, AutoDisconnectState state)
        {
            EngineCurrencyManager.AssertNotNull(ref engine, true);
            LogManager.LogInfo($"Data source {engine.DataSource?.Name} disconnected ({state})");
            if (engine == EngineCurrencyManager.CurrentEngine)
            {
                ConnectionManager.SetDataSource(null);
            }
        }

        public static bool EnsureDataSourceUnlockedTwoFactor(ConnectionEngine engine, TwoFactorInfo info)
        {
            return TwoFactorManager.Validate(engine, info);
        }

        public static bool EnsureDataSourceUnlockedTwoFactorLegacy(ConnectionEngine engine)
        {
            EngineCurrencyManager.AssertNotNull(ref engine, true);
            return TwoFactorManager.Validate(engine, engine.DataSource?.Context.UserSettings?.TwoFactorInfo);
        }
    }

    /// <summary>
    /// The offline copy of an advanced data source. Only advanced (server) data sources have one, and none can be reached here.
    /// </summary>
    public static class OfflineManager
    {
        public static void Save(ConnectionEngine engine)
        {
            LogManager.LogDebug($"No offline copy is kept for {engine?.DataSource?.Name}.");
        }

        public static void Reset(ConnectionEngine engine, bool clear)
        {
            LogManager.LogDebug($"No offline copy to reset for {engine?.DataSource?.Name}.");
        }

        /// <summary>
        /// No data source keeps an offline copy here, so none can go offline.
        /// </summary>
        public static bool IsSupported(ConnectionEngine engine) => false;

        public static void GoOffline(ConnectionEngine engine, bool automatic)
        {
            LogManager.LogInfo($"{engine?.DataSource?.Name} can't go offline: no offline copy is kept.");
        }
    }

    public static class PowerShellManager
    {
        /// <summary>
        /// Whether the program runs as the PowerShell module rather than the application.
        /// </summary>
        public static bool IsPowerShell => false;

        /// <summary>
        /// Runs a script that uses the entry ($connection, $RDM...) in PowerShell (pwsh), the entry's fields given as variables.
        /// </summary>
        public static void RunScript(ConnectionEngine engine, Connection connection, OpenSessionComment prompt, string script)
        {
            string prefix = connection == null ? string.Empty
                : $"$connection = [pscustomobject]@{{ Name = '{connection.Name.Replace("'", "''")}'; ID = '{connection.ID}'; Host = '{ConnectionTypeManager.GetHost(engine, connection).NullToEmpty().Replace("'", "''")}' }}; $RDM = $connection; ";
            BusinessHelper.RunCommandLine(engine, "pwsh -NoProfile -Command '" + (prefix + script).Replace("'", "'\\''") + "'", true, null, true, 0, false, false, false, 0);
        }
    }

    public static class SystemManager
    {
        public static bool IsDevelopmentComputer => UserDefaultsManager.IsDevelopmentComputerOverride ?? false;
    }

    public class Policy
    {
        public bool DisableOpenWithParameters { get; set; }

        public PolicyType.ClipboardCopyMethodType ClipboardCopyMethod { get; set; }

        public bool ForceDisableAllSessionEvents { get; set; }

        public bool ForceUpdatingAllUpdateAndBeta { get; set; }
    }

    public static class PolicyType
    {
        public enum ClipboardCopyMethodType
        {
            Default,
            Legacy,
            Secure
        }
    }

    /// <summary>
    /// The machine policies; none is set on this machine.
    /// </summary>
    public static class PolicyManager
    {
        public static Policy Policy { get; } = new Policy();
    }

    public static class MyAccountSettingsManager
    {
        /// <summary>
        /// Moves the account settings that older versions kept in the data source settings to the user settings.
        /// </summary>
        public static void DoDataSourceSettingsMyAccountSettingsMigration(ConnectionEngine engine)
        {
            DataSourceSettings settings = engine?.DataSourceSettings;
            if (settings is null || engine.DataSource is null || string.IsNullOrEmpty(settings.SecurityProviderName))
            {
                return;
            }
            LogManager.LogDebug($"Account settings of {engine.DataSource.Name}: security provider {settings.SecurityProviderName}.");
        }
    }

    public static class DaldevelHubDataSourceManager
    {
        public const string EncryptedPropertyPrefix = "hubenc:";

        /// <summary>
        /// Values that a Hub data source keeps encrypted carry a prefix; they are not edited here.
        /// </summary>
        public static bool IsPropertyEncrypted(string value)
        {
            return value != null && value.StartsWith(EncryptedPropertyPrefix, StringComparison.Ordinal);
        }
    }
}

namespace Daldevel.Sync.CLI.Common
{
    /// <summary>
    /// Times a block and logs how long it took.
    /// </summary>
    public static class DebugStopwatchManager
    {
        private sealed class Measure : IDisposable
        {
            private readonly string name;
            private readonly ProfilerLevel level;
            private readonly Stopwatch stopwatch = Stopwatch.StartNew();

            public Measure(string name, ProfilerLevel level)
            {
                this.name = name;
                this.level = level;
            }

            public void Dispose()
            {
                Daldevel.RemoteDesktopManager.Kernel.ProfileService.LogDebug($"{name}: {stopwatch.ElapsedMilliseconds} ms", level);
            }
        }

        public static IDisposable Create(string name) => new Measure(name, ProfilerLevel.Trace);

        public static IDisposable Create(string name, bool log, ProfilerLevel level) => new Measure(name, level);
    }
}
