using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Business.Options;
using Daldevel.RemoteDesktopManager.DataProtection;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Services;
using Daldevel.Sync.CLI.Common;
using Daldevel.Utils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class DataSourceManager
    {

        #region Events

        public static event IDataSourceService.DataSourceChangedEventHandler DataSourceChanged;
        public static event IDataSourceService.DataSourceChangingEventHandler DataSourceChanging;

        #endregion

        #region Fields

        private static int disableDataSourceAndRepositoryChanging = 0;

        #endregion

        #region Property

        public static BaseConnectionDataSource CurrentUIDataSource { get { return EngineCurrencyManager.CurrentUIEngine.DataSource; } }
        public static string DataSourceID { get { return ConnectionManager.DataSourceID; } }
        public static Guid? DataSourceIDGuid { get { return ConnectionManager.DataSourceIDGuid; } }
        public static BaseConnectionDataSource[] DataSources { get { return OptionManager.OptionSensitive.DataSources; } }
        public static bool DataSourceSelectionPrompted
        {
            get;
            set;
        }

        public static int DataVersion
        {
            get
            {
                if (EngineCurrencyManager.CurrentUIEngine.HasRootConnection)
                {
                    return EngineCurrencyManager.CurrentUIEngine.RootConnection.Root.DataVersion;
                }
                else
                {
                    return 0;
                }
            }
        }
        public static bool DisableDataSourceAndRepositoryChanging
        {
            get
            {
                return disableDataSourceAndRepositoryChanging > 0;
            }
            set
            {
                if (value)
                {
                    disableDataSourceAndRepositoryChanging++;
                }
                else
                {
                    disableDataSourceAndRepositoryChanging--;
                    if (disableDataSourceAndRepositoryChanging < 0)
                    {
                        disableDataSourceAndRepositoryChanging = 0;
                    }
                }
                SetDataSourceAndRepositoryChangingState();
            }
        }
        public static bool DisableDataSourceChanged { get; set; }
        public static BaseConnectionDataSource FirstDataSource { get { return OptionManager.OptionSensitive.FirstDataSource; } }
        public static bool HasDataSources { get { return OptionManager.OptionSensitive.HasDataSources; } }
        public static bool IsAdvancedDataSource { get { return ConnectionManager.DataSource?.IsAdvancedDataSource == true; } }
        public static bool IsDvls { get { return ConnectionManager.DataSource?.DataSourceType == DataSourceType.DvlsSQLServer; } }

        public static bool IsEnterpriseDataSource(ConnectionEngine engine)
        {
            EngineCurrencyManager.AssertNotNull(ref engine);
            return engine.DataSource.IsEnterpriseDataSource;
        }

        public static bool IsHub { get { return ConnectionManager.DataSource?.DataSourceType == DataSourceType.HubSqlServer; } }
        public static bool IsHubPersonal { get { return ConnectionManager.DataSource?.DataSourceType == DataSourceType.HubSqlServerPersonal || ConnectionManager.DataSource?.DataSourceType == DataSourceType.HubPersonalFile; } }
        public static bool IsReadOnly
        {
            get
            {
                BaseConnectionDataSource ds = ConnectionManager.DataSource;
                if (ds == null)
                {
                    return false;
                }

                return ds.IsReadOnly || (ConnectionManager.DataSourceSettings.MajorVersionMismatchMode == MajorVersionMismatchMode.ReadOnly && ds.IsMajorVersionMismatch && !SystemManager.IsDevelopmentComputer);
            }
        }
        public static bool IsRemovedDataSource(ConnectionEngine engine)
        {
            return engine.DataSource?.IsRemoved ?? true; ;
        }

        public static bool IsSQLite { get { return ConnectionManager.DataSource?.DataSourceType == DataSourceType.SQLite; } }
        public static bool IsTemporaryDatasource { get; set; }
        public static bool MergeSessionTools(ConnectionEngine engine)
        {
            EngineCurrencyManager.AssertNotNull(ref engine, true);

            if (engine.DataSource != null && engine.DataSourceSettings.LoadSessionToolInSessions)
            {
                return true;
            }
            return OptionManager.Options.LoadSessionToolInSessions;
        }
        public static bool StayDisconnected { get; set; }
        public static DataSourceUserSettings UserSettings
        {
            get
            {
                if (ConnectionManager.DataSource.Security.IsSupported)
                {
                    if (ConnectionManager.DataSource.Context.CustomSecurity == null)
                    {
                        return ConnectionManager.DataSource.Context.UserSettings;
                    }
                    else
                    {
                        return ConnectionManager.DataSource.Context.CustomSecurity.UserSettings;
                    }
                }
                else
                {
                    return ConnectionManager.DataSource.Context.UserSettings;
                }
            }
        }
        #endregion

        #region Methods

        private static readonly List<Daldevel.RemoteDesktopManager.Business.DataSourcePowerShellCredentials> powerShellCredentials = new List<DataSourcePowerShellCredentials>();

        public static void AddPowerShellCredentials(DataSourcePowerShellCredentials credentials)
        {
            if (credentials == null)
            {
                return;
            }
            powerShellCredentials.Add(credentials);
        }

        public static bool CanSaveDataSourcePassword(BaseConnectionDataSource dataSource)
        {
            if (dataSource == null)
            {
                return true;
            }
            return !dataSource.Context.DataSourceSettings.DisableDataSourcePassword;
        }

        public static Daldevel.RemoteDesktopManager.Business.DataSourceSettings CreateNewDataSourceSettings()
        {
            Daldevel.RemoteDesktopManager.Business.DataSourceSettings dataSourceSettings = new Daldevel.RemoteDesktopManager.Business.DataSourceSettings();

            InitializeDataSourceSettings(dataSourceSettings);

            return dataSourceSettings;
        }

        public static int ExpirationNotification(BaseConnectionDataSource dataSource)
        {
            if (dataSource.DataSourceType == DataSourceType.DvlsSQLServer)
            {
                if (dataSource.Context.DataSourceSettings.ExpirationNotificationDelay == ExpirationNotificationDelay.NoExpiration
                    || dataSource.Context.DataSourceSettings.ExpirationNotificationDelay == ExpirationNotificationDelay.Expired)
                {
                    return 0;
                }
                else if (dataSource.Context.DataSourceSettings.ExpirationNotificationDelay == ExpirationNotificationDelay.Default
                    || dataSource.Context.DataSourceSettings.ExpirationNotificationDelay == ExpirationNotificationDelay.Expires30)
                {
                    return 30;
                }
                else if (dataSource.Context.DataSourceSettings.ExpirationNotificationDelay == ExpirationNotificationDelay.Expires60)
                {
                    return 60;
                }
                else if (dataSource.Context.DataSourceSettings.ExpirationNotificationDelay == ExpirationNotificationDelay.Expires90)
                {
                    return 90;
                }
                else if (dataSource.Context.DataSourceSettings.ExpirationNotificationDelay == ExpirationNotificationDelay.Expires)
                {
                    return dataSource.Context.DataSourceSettings.ExpirationNotificationDelayValue;
                }
            }
            return dataSource.Context.DataSourceSettings.ExpirationNotificationDelayValue;
        }

        public static BaseConnectionDataSource FindDataSource(string id)
        {
            if (string.IsNullOrEmpty(id))
            {
                return null;
            }

            if (ArrayUtils.IsNullOrEmpty(DataSources))
            {
                return null;
            }

            foreach (BaseConnectionDataSource dataSource in DataSources)
            {
                if (dataSource.IDString == id)
                {
                    return dataSource;
                }
            }
            return null;
        }

        public static BaseConnectionDataSource FindDataSource(Guid id, bool checkForDatabaseID = false)
        {
            if (ConnectionManager.DataSource?.ID == id)
            {
                return ConnectionManager.DataSource;
            }

            if (ArrayUtils.IsNullOrEmpty(DataSources))
            {
                return null;
            }

            foreach (BaseConnectionDataSource dataSource in DataSources)
            {
                if (dataSource.ID == id)
                {
                    return dataSource;
                }
            }

            if (checkForDatabaseID)
            {
                return FindDataSourceByDBID(id.ToString());
            }

            return null;
        }

        public static BaseConnectionDataSource FindDataSourceByDataSourceID(string dataSourceID)
        {
            if (string.IsNullOrEmpty(dataSourceID))
            {
                return null;
            }

            foreach(BaseConnectionDataSource dataSource in DataSources)
            {
                if(string.Equals(dataSource.IDString, dataSourceID, StringComparison.OrdinalIgnoreCase))
                {
                    return dataSource;
                }
            }

            return null;
        }

        public static BaseConnectionDataSource FindDataSourceByDBID(string dbid)
        {
            if (string.IsNullOrEmpty(dbid))
            {
                return null;
            }
            else
            {
                foreach (BaseConnectionDataSource ds in DataSources)
                {
#pragma warning disable CA1310 // Specify StringComparison for correctness
                    if (string.Equals(ds.DBID, dbid, StringComparison.OrdinalIgnoreCase))
#pragma warning restore CA1310 // Specify StringComparison for correctness
                    {
                        return ds;
                    }
                    else if (string.Equals(ds.IDString, dbid, StringComparison.OrdinalIgnoreCase))
                    {
                        return ds;
                    }
                }
            }
            return null;
        }

        public static string FindDataSourceIDByDBID(string dbid)
        {
            if (ConnectionManager.DataSource != null && string.Equals(ConnectionManager.DataSource.DBID, dbid, StringComparison.OrdinalIgnoreCase))
            {
                return ConnectionManager.DataSourceID;
            }

            var source = FindDataSourceByDBID(dbid);

            if (source == null)
            {
                return dbid;
            }

            return source.IDString;
        }

        public static BaseConnectionDataSource[] FindDataSourcesByDBID(string dbid)
        {
            if (string.IsNullOrEmpty(dbid))
            {
                return null;
            }
            else
            {
                List<BaseConnectionDataSource> dataSources = new List<BaseConnectionDataSource>();

                foreach (BaseConnectionDataSource ds in DataSources)
                {
#pragma warning disable CA1310 // Specify StringComparison for correctness
                    if (string.Equals(ds.DBID, dbid, StringComparison.OrdinalIgnoreCase))
#pragma warning restore CA1310 // Specify StringComparison for correctness
                    {
                        dataSources.Add(ds);
                    }
                    else if (string.Equals(ds.IDString, dbid, StringComparison.OrdinalIgnoreCase))
                    {
                        dataSources.Add(ds);
                    }
                }

                return dataSources.ToArray();
            }
        }

        public static DataSourcePowerShellCredentials FindPowerShellCredentials(string dataSourceId)
        {
            return powerShellCredentials.Find(credentials => credentials.DataSourceId == dataSourceId);
        }

        public static BaseConnectionDataSource GetDefaultDataSource()
        {
            if (ArrayUtils.IsNullOrEmpty(DataSources))
            {
                return null;
            }

            foreach (BaseConnectionDataSource dataSource in DataSources)
            {
                if (dataSource.IsDefault)
                {
                    return dataSource;
                }
            }

            return DataSources[0];
        }

        public static bool IsCurrent(this BaseConnectionDataSource datasource)
        {
            return datasource == ConnectionManager.DataSource;
        }

        public static bool IsDatabaseUpgradeRequired(BaseConnectionDataSource dataSource)
        {
            if (dataSource == null)
            {
                return false;
            }

            bool result = dataSource.IsReady && dataSource.Upgrader?.IsUpgradeRequired == true;

            string state = $"IsDatabaseUpgradeRequired - Result:{(result ? "true" : "false")}, IsReady/IsLogged:{dataSource.IsReady}/{dataSource.IsLogged}";

            if (result)
            {
                state += $", UpgradeActionCount:{dataSource.Upgrader?.UpgradeActionCount}, DatabaseVersion:{dataSource.Upgrader?.DatabaseVersion}";

            }

            Kernel.ProfileService.LogDebug(state, ProfilerLevel.Trace);

            return result;
        }

        public static bool IsDataSourceOnline(BaseConnectionDataSource dataSource)
        {
            using (DebugStopwatchManager.Create("IsDataSourceOnline", true, ProfilerLevel.Verbose))
            {
                if (dataSource.SupportPingOnline)
                {
                    if (!dataSource.PingOnline())
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        public static bool IsWebUISupported(SecurityManagementOpenMode mode)
        {
            if (ConnectionManager.DataSource == null)
            {
                return false;
            }

            return ConnectionManager.DataSource.Security.IsWebUISupported(mode);
        }

        public static void MigrateDataSources(BaseConnectionDataSource[] dataSources)
        {
            if (ArrayUtils.IsNullOrEmpty(dataSources))
            {
                return;
            }

            FixupDataSourceId(dataSources);

            foreach (BaseConnectionDataSource dataSource in dataSources)
            {
                MigrateDataSourcePlatformSpecific(dataSource);
            }
        }

        public static void ProcessDataSourceSettingsPolicies(ConnectionEngine engine, bool doMyAccountSettingsMigration)
        {
            bool isSettingsChanged = false;

            if (doMyAccountSettingsMigration)
            {
                MyAccountSettingsManager.DoDataSourceSettingsMyAccountSettingsMigration(engine);
            }

            if (engine.DataSourceSettings.DisableAutoUpdateMac && OptionManager.Options.CheckForUpdateAtStartup)
            {
                OptionManager.Options.CheckForUpdateAtStartup = false;
                OptionManager.Options.DisableAutoUpdate = true;

                isSettingsChanged = true;
            }

            if (engine.DataSourceSettings.DisableStackTrace && !OptionManager.Options.DisableStackTrace)
            {
                OptionManager.Options.DisableStackTrace = true;

                isSettingsChanged = true;
            }

            if (isSettingsChanged)
            {
                OptionManager.SaveOptions(false);
            }
        }
        public static void ProcessDataSourceSystemMessage(ConnectionEngine engine)
        {
            if (engine == null)
            {
                return;
            }
            if (!engine.IsDataSourceSettingsLoaded)
            {
                return;
            }
            var dataSourceSettings = engine.DataSourceSettings;

            if (string.IsNullOrEmpty(dataSourceSettings.SystemMessage))
            {
                RemoveIgnoreSystemMessage(engine);
                return;
            }

            if (dataSourceSettings.SystemMessage == engine.DataSource.LastSystemMessage)
            {
                return;
            }

            if (PowerShellManager.IsPowerShell || ApplicationManager.IsLauncher)
            {
                return;
            }

            var messageHash = Daldevel.Utils.UnsafeEncryptionUtils.CreateSHAHash(dataSourceSettings.SystemMessage);

            var ignoredSystemMessageInfo = FindIgnoredSystemMessageInfo(dataSourceSettings, dataSourceSettings.DBID, true);
            if ((ignoredSystemMessageInfo != null) && (ignoredSystemMessageInfo.Message == messageHash))
            {
                return;
            }

            ThreadManager.Invoke(() =>
            {
                if (!ShowSystemMessage(dataSourceSettings.SystemMessage))
                {
                    return;
                }
                ignoredSystemMessageInfo = FindIgnoredSystemMessageInfo(dataSourceSettings, dataSourceSettings.DBID, false);
                ignoredSystemMessageInfo.Message = messageHash;
                OptionManager.SaveOptionExtension();
            });
            engine.DataSource.LastSystemMessage = dataSourceSettings.SystemMessage ?? string.Empty;
        }
        public static void RemovePowerShellCredentials(string dataSourceId)
        {
            DataSourcePowerShellCredentials credentials = FindPowerShellCredentials(dataSourceId);
            if (credentials == null)
            {
                return;
            }
            powerShellCredentials.Remove(credentials);
        }

        public static string ResolvePasswordHistory(ConnectionEngine engine, Connection connection, PasswordHistory passwordHistory)
        {
            EngineCurrencyManager.AssertNotNull(ref engine, true);
            return engine.DataSource.ResolvePasswordHistory(connection, passwordHistory);
        }

        public static void ResolvePasswords(ConnectionEngine engine, Connection connection)
        {
            EngineCurrencyManager.AssertNotNull(ref engine, true);
            engine.DataSource.ResolvePasswords(engine, connection);
        }

        public static void ResolvePasswords(ConnectionEngine engine, Connection connection, AttachmentItem attachment)
        {
            EngineCurrencyManager.AssertNotNull(ref engine, true);
            engine.DataSource.ResolvePasswords(connection, attachment);
        }

        public static string ResolveSensitiveHistory(ConnectionEngine engine, Connection connection, PasswordHistory passwordHistory)
        {
            EngineCurrencyManager.AssertNotNull(ref engine, true);
            return engine.DataSource.ResolveSensitiveHistory(connection, passwordHistory);
        }

        public static void ResolveSensitives(ConnectionEngine engine, Connection connection)
        {
            EngineCurrencyManager.AssertNotNull(ref engine, true);
            engine.DataSource.ResolveSensitives(engine, connection);
        }

        public static void SaveDataSourceSettings(ConnectionEngine engine, DataSourceSettings newDataSourceSettings)
        {
            EngineCurrencyManager.AssertNotNull(ref engine, true);
            engine.DataSource.SaveDataSourceSettings(newDataSourceSettings);

            ConnectionManager.RefreshDataSourceSettings(engine);
        }

        public static void SaveUserSettings(ConnectionEngine engine)
        {
            EngineCurrencyManager.AssertNotNull(ref engine, true);

            BaseConnectionDataSource dataSource = engine.DataSource;

            try
            {
                if (dataSource.Security.IsUserSettingsSupported && dataSource.Context.CustomSecurity != null)
                {
                    dataSource.Context.CustomSecurity.SetUserSettings(dataSource.Context.CustomSecurity.UserSettings.ToXml(dataSource.IsOffline));
                    if (!dataSource.IsOffline)
                    {
                        dataSource.Security.SaveUserSettings();
                    }

                    OfflineManager.Save(engine);
                }
            }
            finally
            {
                if (!dataSource.IsOffline)
                {
                    dataSource.ResetUserCache();
                }

                OptionManager.SaveOptions(true);
                OptionManager.SaveOptionsSensitive();
            }
        }

        public static bool SelectDataSource(Guid dataSourceID)
        {
            foreach (BaseConnectionDataSource dataSource in DataSources)
            {
                if (dataSource.ID == dataSourceID)
                {
                    ConnectionManager.SetDataSource(dataSource);
                    return true;
                }
            }

            return false;
        }

        public static bool UpgradeDatabase(ConnectionEngine engine)
        {
            if (engine.VaultMode != VaultMode.Normal)
            {
                // User password only load offline data, don't send this kind of request to a server.
                return true;
            }

            BaseConnectionDataSource dataSource = engine.DataSource;

            if (!dataSource.IsDatabaseUpgradeSupported)
            {
                return true;
            }

            bool result = true;

            ThreadManager.Invoke(() =>
            {
                dataSource.Context.NeedsDBUpgrade = false;

                if (IsDatabaseUpgradeRequired(dataSource))
                {
                    if (dataSource.Upgrader.Upgrade())
                    {
                        if (!dataSource.IsAutomaticDatabaseUpgradeSupported)
                        {
                            Kernel.UIService.ShowMessage(Daldevel.RemoteDesktopManager.Properties.MsgResources.DatabaseUpgradeSuccessful);
                        }
                    }
                    else
                    {
                        dataSource.Context.NeedsDBUpgrade = true;
                        result = false;
                    }
                }
            });

            return result;
        }

        private static IgnoredSystemMessageInfo FindIgnoredSystemMessageInfo(DataSourceSettings dataSourceSettings, string dbID, bool allowEmpty)
        {
            foreach (IgnoredSystemMessageInfo info in OptionManager.OptionExtension.IgnoredSystemMessageList)
            {
                if ((info.DBID != dataSourceSettings.DBID) || (info.DBID != dbID))
                {
                    continue;
                }
                return info;
            }

            if (allowEmpty)
            {
                return null;
            }

            var ignoredSystemMessageInfo = new IgnoredSystemMessageInfo(dbID);

            OptionManager.OptionExtension.IgnoredSystemMessageList.Add(ignoredSystemMessageInfo);

            return ignoredSystemMessageInfo;
        }

        private static void FixupDataSourceId(BaseConnectionDataSource[] dataSources)
        {
            var dataSourcesIds = new List<string>();
            var hasDuplicates = false;

            foreach (BaseConnectionDataSource source in dataSources)
            {
                if (dataSourcesIds.Exists(s => s == source.IDString))
                {
                    hasDuplicates = true;
                    break;
                }

                dataSourcesIds.Add(source.IDString);
            }

            if (!hasDuplicates)
            {
                return;
            }

            LogManager.LogInfo("Data source guid duplicate, modifying the id");

            dataSourcesIds.Clear();
            foreach (var source in dataSources)
            {
                if (dataSourcesIds.Contains(source.IDString))
                {
                    source.ID = Guid.NewGuid();
                }

                dataSourcesIds.Add(source.IDString);
            }
        }

        private static void InitializeDataSourceSettings(DataSourceSettings settings)
        {
            if (settings == null)
            {
                return;
            }

            settings.SecurityProviderName = Daldevel.RemoteDesktopManager.Business.DefaultSecurityProvider.ProviderName;
            settings.DBID = Guid.NewGuid().ToString().ToUpperInvariant();
        }

        private static void RemoveIgnoreSystemMessage(ConnectionEngine engine)
        {
            if (engine == null)
            {
                return;
            }
            if (!engine.IsDataSourceSettingsLoaded)
            {
                return;
            }
            var ignoredSystemMessageInfo = FindIgnoredSystemMessageInfo(engine.DataSourceSettings, engine.DataSourceSettings.DBID, true);
            if (ignoredSystemMessageInfo == null)
            {
                return;
            }
            OptionManager.OptionExtension.IgnoredSystemMessageList.Remove(ignoredSystemMessageInfo);
        }

        private static List<Guid> datasourceVersionMismatchIdList = new List<Guid>();
        public static List<Guid> DatasourceVersionMismatchIdList { get => datasourceVersionMismatchIdList ?? new List<Guid>(); set => datasourceVersionMismatchIdList = value; }

        #endregion

#if MAC
#pragma warning disable IDE0060 // Remove unused parameter
#endif
        public static bool ApplyPolicies(ConnectionEngine engine, Business.DataSourceSettings dataSourceSettings, bool isLoadDataSourceSettings = false)
        {
            EngineCurrencyManager.AssertNotNull(ref engine, true);
            engine = engine.SharedEngine;

            bool isSettingsChanged = false;

            try
            {
                if (dataSourceSettings == null)
                {
                    return true;
                }

                if (dataSourceSettings.InstalledAddOns != null && dataSourceSettings.InstalledAddOns.Any())
                {
                    OptionManager.Options.InstalledAddOns = OptionManager.Options.InstalledAddOns?.Union(dataSourceSettings.InstalledAddOns).ToArray();
                }

                // Over-ride the dataSource ID
                if (!string.IsNullOrEmpty(dataSourceSettings.DBID))
                {
                    engine.DataSource.DBID = dataSourceSettings.DBID;
                }

                if (dataSourceSettings.DisableDataSourcePassword)
                {
                    engine.DataSource.DisableDataSourcePassword();
                }

                if (dataSourceSettings.ForceApplicationPasswordWindows && !LockManager.CanLockWithApplicationPassword)
                {
                    Kernel.LockService.ClearApplicationLogon();
                    Kernel.LockService.SaveIntegratedFlag();
                    LockManager.SaveIntegratedFlag();
                }

                if (dataSourceSettings.HideRegistration)
                {
                    OptionManager.Options.UseDefaultRegistration = false;
                }

                if (PolicyManager.Policy.DisableOpenWithParameters)
                {
                    OptionManager.Options.AllowSpecialOpenInDashboard = false;
                    OptionManager.Options.AllowSwitchDisplayOpenInDashboard = false;
                }

                if (dataSourceSettings.ForceApplicationGoogleAuthentification && string.IsNullOrEmpty(LockManager.GoogleAuthenticatorKey))
                {
                    if (Kernel.UIService.ShowQuestionMessage(Daldevel.RemoteDesktopManager.Properties.MsgResources.YouNeedToHaveAGoogleAuthenticatorAccountToLogonDoYouWantToConfigureIt, Daldevel.RemoteDesktopManager.Properties.UIResources.lblConfigure, Daldevel.RemoteDesktopManager.Properties.UIResources.lblCancel) == System.Windows.Forms.DialogResult.Cancel)
                    {
                        isSettingsChanged = true;
                        return false;
                    }

                    TwoFactorInfo twoFactorInfo = new TwoFactorInfo();

                    if (!Kernel.UIService.ConfigureGoogleAuthenticator(engine, twoFactorInfo, false))
                    {
                        isSettingsChanged = true;
                        return false;
                    }
                    Kernel.LockService.GoogleAuthenticatorKey = twoFactorInfo.Key;
                }

                return true;
            }
            finally
            {
                if (isSettingsChanged)
                {
                    BaseConnectionDataSource ds = engine.DataSource;

                    if (ds.IsAdvancedDataSource)
                    {
                        if (ds.Offline.ClearOfflineOnLoad)
                        {
                            engine.ResetUserSecurityContextAndCaches();
                            OfflineManager.Reset(engine, true);
                        }
                    }

                    if (Kernel.UIService.FrmMain != null)
                    {
                        Kernel.UIService.FrmMain.RefreshDataSources();
                        Kernel.UIService.FrmMain.RefreshSelectedDataSource();
                    }
                }
            }
        }
#if MAC
#pragma warning restore IDE0060 // Remove unused parameter
#endif

        public static void SelectDataSource()
        {
            BaseConnectionDataSource selectedDataSource = Kernel.UIService.SelectDataSource();

            if (selectedDataSource != null)
            {
                ConnectionManager.SetDataSource(selectedDataSource);

                Kernel.UIService.FrmMain.RefreshDataSources();
            }
        }

        private static int tickCount = 0;

        public static void Tick()
        {
            tickCount++;

            if (tickCount > 30)
            {
                tickCount = 0;

                // Perform a periodical database tick
                ConnectionManager.DataSource?.Tick();
            }
        }

        #region Engines

        public static bool InvokeDataSourceChanging(BaseConnectionDataSource currentDataSource, BaseConnectionDataSource newDataSource)
        {
            DataSourceChanging?.Invoke(currentDataSource, new DataSourceChangingEventArgs(currentDataSource, newDataSource));
            return true;
        }

        public static void InvokeDataSourceChanged(BaseConnectionDataSource dataSource)
        {
            DataSourceChanged?.Invoke(dataSource, new DataSourceChangedEventArgs(dataSource));

            tickCount = 0;

            SyncTypeManager.Reset();

            if (OptionManager.Options.ReloadAgentOnDataSourceVaultChange)
            {
                if (KeyAgentManager.IsRunning)
                {
                    KeyAgentManager.StopAgent();
                    KeyAgentManager.StartAgent(EngineCurrencyManager.CurrentEngine);
                }
            }

            var engine = dataSource.Engine;

            if (OptionManager.Options.ReOpenLastDatasource)
            {
                Kernel.ActionService.SetDefaultDataSource(engine);
            }

            RegistrationManager.LicenseDatasourceID = ConnectionManager.DataSourceIDGuid ?? Guid.Empty;
        }

        #endregion

        private static void SetDataSourceAndRepositoryChangingState()
        {
        }

        private static bool ShowSystemMessage(string systemMessage)
        {
            var result = Kernel.UIService.ShowSystemMessage(systemMessage);

            return result.DontShowMessageAgain;
        }

        public static void PromptVersionMismatchMessage(Guid dataSourceId)
        {
            Kernel.UIService.PromptVersionMismatchMessage();
            DatasourceVersionMismatchIdList.Add(dataSourceId);
        }

        private static bool MigrateDataSourcePlatformSpecific(BaseConnectionDataSource dataSource)
        {
            return false;
        }
    }
}
