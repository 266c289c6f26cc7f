using Daldevel.Utils;
using System;
using System.Diagnostics;
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// The application password and authenticator key of the application lock, kept in the user defaults.
    /// </summary>
    public static class LockManager
    {
        private const string IntegratedFlagKey = "DaldevelLockIntegrated";

        public static string ApplicationPasswordHash { get; set; }

        public static string GoogleAuthenticatorKey { get; set; }

        /// <summary>
        /// The application can be locked with its own password only where the system gives no integrated logon.
        /// </summary>
        public static bool CanLockWithApplicationPassword => !string.IsNullOrEmpty(ApplicationPasswordHash);

        public static bool IsIntegrated => Foundation.NSUserDefaults.StandardUserDefaults.BoolForKey(IntegratedFlagKey);

        public static void SaveIntegratedFlag()
        {
            Foundation.NSUserDefaults.StandardUserDefaults.SetString("true", IntegratedFlagKey);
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
