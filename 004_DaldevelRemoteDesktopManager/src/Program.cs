using System;
using System.IO;
using System.Threading;
using AppKit;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Business.Options;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.Protocols;
using Daldevel.Sparkle;

namespace Daldevel.RemoteDesktopManager
{
    public static class Program
    {
        private const string SettingsOption = "--settings";

        public static int Main(string[] args)
        {
            string settingsDirectory = GetSettingsDirectory(args);
            if (string.IsNullOrEmpty(settingsDirectory))
            {
                Console.Error.WriteLine($"The settings folder is missing: give {SettingsOption} <folder> or set {FileManager.SettingsDirectoryVariable}.");
                return 2;
            }

            settingsDirectory = Path.GetFullPath(settingsDirectory);
            Directory.CreateDirectory(settingsDirectory);
            FileManager.SettingsDirectory = settingsDirectory;
            // The macOS stand-in keeps the user defaults in the same folder.
            Environment.SetEnvironmentVariable(FileManager.SettingsDirectoryVariable, settingsDirectory);
            NSApplication.Init();
            ServiceContainer.Register<BaseKeyboardSimulator>(new MacKeyboardSimulator());
            DaldevelProtocols.SshKnownHostsPath = Path.Combine(settingsDirectory, "known_hosts");
            DaldevelProtocols.SslCertificateKnownHostsPath = Path.Combine(settingsDirectory, "known_certificates");
            DaldevelProtocols.Initialize();

            LogManager.LogInfo($"Starting {ApplicationManager.ApplicationName} {ApplicationManager.Version}, settings in {settingsDirectory}");
            LogManager.LogInfo("Installation " + UserDefaultsManager.ApplicationInstallUniqueID);
            LogManager.LogInfo(DaldevelProtocols.Version);

            bool firstStart = !OptionManager.OptionsFileExists;
            Option options = OptionManager.LoadOptions();
            RegistrationManager.GetJwtForSerial(RegistrationManager.Serial);
            if (RegistrationManager.IsTrial)
            {
                int remainingDays = RegistrationManager.TrialRemainingDays;
                if (remainingDays <= 0)
                {
                    LogManager.LogError("The trial period is over: a licence is needed.");
                    return 3;
                }
                LogManager.LogInfo($"Trial: {remainingDays} days remaining");
                TrayNotifierManager.Initialize();
            }
            else
            {
                LogManager.LogInfo("Registered");
            }

            if (firstStart)
            {
                OptionManager.SaveOptions(false);
                LogManager.LogInfo("First start: options created in " + FileManager.OptionsFileName);
            }
            else
            {
                LogManager.LogInfo("Options read from " + FileManager.OptionsFileName);
            }

            LogManager.LogInfo($"{ConnectionTypeManager.Descriptors.Length} entry types registered");
            if (!UnlockApplication())
            {
                LogManager.LogError("The application stays locked.");
                return 4;
            }
            OpenDefaultDataSource(settingsDirectory);

            LogManager.LogInfo($"Check for updates at start: {options.CheckForUpdateAtStartup}, key agent at start: {options.StartKeyAgentOnApplicationStart}");
            NetworkHelper.GoOfflineOnNetworkChange = options.AutoGoOfflineOnNetworkChange;
            if (options.StartKeyAgentOnApplicationStart)
            {
                KeyAgentManager.StartAgent(EngineCurrencyManager.CurrentEngine);
                LogManager.LogInfo(KeyAgentManager.IsRunning ? $"Key agent started: {KeyAgentManager.GetAllKeys().Length} keys" : "The key agent did not start");
            }
            // On macOS the application's bundle gives the updater its feed.
            bool useBetaFeed = RegistrationManager.IsBeta || PolicyManager.Policy.ForceUpdatingAllUpdateAndBeta || options.CheckForUpdateType == AutoUpdateType.Beta;
            SUUpdater.SharedUpdater.FeedURL = new Foundation.NSUrl(useBetaFeed ? ApplicationManager.Descriptor.UpdateFeedBetaUrl : ApplicationManager.Descriptor.UpdateFeedUrl);
            if (options.CheckForUpdateAtStartup && !EngineCurrencyManager.CurrentEngine.DataSourceSettings.DisableAutoUpdateMac)
            {
                ThreadManager.ExecuteInBackground(_ => UpdateManager.CheckForUpdateInBackground());
            }

            Application.Tick += DataSourceManager.Tick;
            using (new Timer(_ => NSApplication.SharedApplication.BeginInvokeOnMainThread(Application.RaiseTick), null, 1000, 1000))
            {
                LogManager.LogInfo("Run loop started");
                NSApplication.Main(args);
            }
            LogManager.LogInfo("Run loop stopped");

            OptionManager.SaveOptions(false);
            // What was remembered while running (devices) is in the sensitive options.
            OptionManager.SaveOptionsSensitive();
            LogManager.LogInfo("Stopped");
            return 0;
        }

        /// <summary>
        /// A locked application (application password, second factors, Touch ID) asks to be unlocked before anything is
        /// opened; with no window, the password is read from the console.
        /// </summary>
        private static bool UnlockApplication()
        {
            Kernel.LockService.EnsureLockedIfNeeded();
            while (Kernel.LockService.IsLocked)
            {
                string password = LockManager.CanLockWithApplicationPassword || LockManager.CanLockWithWindowsPassword
                    ? Kernel.UIService.ShowApplicationPassword()
                    : string.Empty;
                if (password == null)
                {
                    return false;
                }
                if (!Kernel.LockService.EnsureApplicationUnlocked(password))
                {
                    LogManager.LogInfo("Unable to unlock the application");
                    if (!LockManager.CanLockWithApplicationPassword && !LockManager.CanLockWithWindowsPassword)
                    {
                        return false;
                    }
                }
            }
            LogManager.LogInfo("Application unlocked");
            return true;
        }

        /// <summary>
        /// Opens the data source that the options mark as default (on a first start, a SQLite data source in the
        /// settings folder), upgrades its database and migrates its entries when needed and applies its settings and policies.
        /// </summary>
        private static void OpenDefaultDataSource(string settingsDirectory)
        {
            DataSourceManager.MigrateDataSources(DataSourceManager.DataSources);
            BaseConnectionDataSource dataSource = DataSourceManager.GetDefaultDataSource();
            if (dataSource is null)
            {
                dataSource = new SQLiteConnectionDataSource
                {
                    Name = "Local Data Source",
                    Database = Path.Combine(settingsDirectory, "Connections.db"),
                    IsDefault = true
                };
                OptionManager.OptionSensitive.AddDataSource(dataSource);
                OptionManager.SaveOptionsSensitive();
                LogManager.LogInfo("Data source created: " + dataSource.Name);
            }

            ConnectionManager.SetDataSource(dataSource);
            ConnectionEngine engine = EngineCurrencyManager.CurrentEngine;
            if (DataSourceManager.IsDatabaseUpgradeRequired(dataSource) && DataSourceManager.UpgradeDatabase(engine))
            {
                engine.Load();
            }
            if (dataSource.IsReady && !dataSource.IsReadOnly && MigrationConnectionManager.MigrateDataSource(engine))
            {
                LogManager.LogInfo("Entries of an older version migrated");
            }
            if (!DataSourceManager.ApplyPolicies(engine, engine.DataSourceSettings, true))
            {
                LogManager.LogError($"The policies of the data source {dataSource.Name} could not be applied.");
            }
            DataSourceManager.ProcessDataSourceSettingsPolicies(engine, true);
            DataSourceManager.ProcessDataSourceSystemMessage(engine);
            LogManager.LogInfo($"Data source {dataSource.Name} ({dataSource.DataSourceType}) open: {(dataSource.IsReady ? "ready" : "unavailable")}, {engine.Connections.Length} entries");
        }

        private static string GetSettingsDirectory(string[] args)
        {
            int index = Array.IndexOf(args, SettingsOption);
            if (index >= 0 && index + 1 < args.Length)
            {
                return args[index + 1];
            }
            return Environment.GetEnvironmentVariable(FileManager.SettingsDirectoryVariable);
        }
    }
}
