/*
 * Exposes the data-source manager's state, events and operations through the data-source service
 * interface. Apart from ChangingDataSourceFromSave, every property reads and writes static members
 * of the manager. Flags such as DisableDataSourceChanged or StayDisconnected that are set through
 * one instance are therefore seen by all instances and by code that uses the manager directly. The
 * change events attach to the manager's events, and the Invoke methods also forward to the
 * manager.
 */
namespace Daldevel.RemoteDesktopManager.Services
{
    using System;
    using System.Collections.Generic;
    using Daldevel.RemoteDesktopManager.Business;
    using Daldevel.RemoteDesktopManager.Business.DataSources;
    using Daldevel.RemoteDesktopManager.Managers;

    public class DataSourceService : IDataSourceService
    {
        /// <summary>
        /// The add and remove accessors keep no delegate field here. Handlers live in the manager's
        /// event, so a handler stays subscribed after the service object is dropped and must be
        /// removed with the same delegate instance.
        /// </summary>
        public event IDataSourceService.DataSourceChangedEventHandler DataSourceChanged
        {
            add { DataSourceManager.DataSourceChanged += value; }
            remove { DataSourceManager.DataSourceChanged -= value; }
        }

        public event IDataSourceService.DataSourceChangingEventHandler DataSourceChanging
        {
            add { DataSourceManager.DataSourceChanging += value; }
            remove { DataSourceManager.DataSourceChanging -= value; }
        }

        /// <summary>
        /// This is the only state held by the instance itself. Unlike the other flags it is not
        /// shared with the manager, so each service instance has its own value, starting at false.
        /// </summary>
        public bool ChangingDataSourceFromSave { get; set; }

        public BaseConnectionDataSource CurrentUIDataSource => DataSourceManager.CurrentUIDataSource;

        public BaseConnectionDataSource[] DataSources => DataSourceManager.DataSources;

        /// <summary>
        /// Getting and setting both pass through to the manager's property, so this instance holds
        /// no copy of the list.
        /// </summary>
        public List<Guid> DatasourceVersionMismatchIdList
        {
            get { return DataSourceManager.DatasourceVersionMismatchIdList; }
            set { DataSourceManager.DatasourceVersionMismatchIdList = value; }
        }

        /// <summary>
        /// Writes go straight to the manager's static flag, so setting it here affects every other
        /// consumer of the manager.
        /// </summary>
        public bool DisableDataSourceChanged
        {
            get { return DataSourceManager.DisableDataSourceChanged; }
            set { DataSourceManager.DisableDataSourceChanged = value; }
        }

        public bool DisableDataSourceAndRepositoryChanging
        {
            get { return DataSourceManager.DisableDataSourceAndRepositoryChanging; }
            set { DataSourceManager.DisableDataSourceAndRepositoryChanging = value; }
        }

        public BaseConnectionDataSource FirstDataSource => DataSourceManager.FirstDataSource;

        public bool HasDataSources => DataSourceManager.HasDataSources;

        public bool IsAdvancedDataSource => DataSourceManager.IsAdvancedDataSource;

        public bool IsDvls => DataSourceManager.IsDvls;

        public bool IsHub => DataSourceManager.IsHub;

        public bool IsHubPersonal => DataSourceManager.IsHubPersonal;

        /// <summary>
        /// Like the other settable flags, this one has no backing field in the service.
        /// </summary>
        public bool IsTemporaryDatasource
        {
            get { return DataSourceManager.IsTemporaryDatasource; }
            set { DataSourceManager.IsTemporaryDatasource = value; }
        }

        public string ServiceName => nameof(DataSourceService);

        public bool StayDisconnected
        {
            get { return DataSourceManager.StayDisconnected; }
            set { DataSourceManager.StayDisconnected = value; }
        }

        public DataSourceUserSettings UserSettings => DataSourceManager.UserSettings;

        /// <summary>
        /// isLoadDataSourceSettings defaults to false and is passed through with the settings. The
        /// boolean result comes back unchanged from the manager.
        /// </summary>
        public bool ApplyPolicies(ConnectionEngine engine, DataSourceSettings dataSourceSettings, bool isLoadDataSourceSettings = false)
        {
            return DataSourceManager.ApplyPolicies(engine, dataSourceSettings, isLoadDataSourceSettings);
        }

        public bool CanSaveDataSourcePassword(BaseConnectionDataSource dataSource)
        {
            return DataSourceManager.CanSaveDataSourcePassword(dataSource);
        }

        public DataSourceSettings CreateNewDataSourceSettings()
        {
            return DataSourceManager.CreateNewDataSourceSettings();
        }

        /// <summary>
        /// The Guid overload always passes false as the manager's second argument, so that option
        /// cannot be chosen through the service. The string overload uses the manager's
        /// one-argument form.
        /// </summary>
        public BaseConnectionDataSource FindDataSource(Guid id)
        {
            return DataSourceManager.FindDataSource(id, false);
        }

        public BaseConnectionDataSource FindDataSource(string id)
        {
            return DataSourceManager.FindDataSource(id);
        }

        public BaseConnectionDataSource FindDataSourceByDataSourceID(string dataSourceID)
        {
            return DataSourceManager.FindDataSourceByDataSourceID(dataSourceID);
        }

        public BaseConnectionDataSource FindDataSourceByDBID(string dbid)
        {
            return DataSourceManager.FindDataSourceByDBID(dbid);
        }

        public string FindDataSourceIDByDBID(string dbid)
        {
            return DataSourceManager.FindDataSourceIDByDBID(dbid);
        }

        public DataSourcePowerShellCredentials FindPowerShellCredentials(string dataSourceId)
        {
            return DataSourceManager.FindPowerShellCredentials(dataSourceId);
        }

        public BaseConnectionDataSource GetDefaultDataSource()
        {
            return DataSourceManager.GetDefaultDataSource();
        }

        public void InvokeDataSourceChanged(BaseConnectionDataSource dataSource)
        {
            DataSourceManager.InvokeDataSourceChanged(dataSource);
        }

        /// <summary>
        /// Returns the manager's answer for the proposed switch from the current data source to the
        /// new one; the service adds no checks of its own.
        /// </summary>
        public bool InvokeDataSourceChanging(BaseConnectionDataSource currentDataSource, BaseConnectionDataSource newDataSource)
        {
            return DataSourceManager.InvokeDataSourceChanging(currentDataSource, newDataSource);
        }

        public bool IsCurrent(BaseConnectionDataSource dataSource)
        {
            return DataSourceManager.IsCurrent(dataSource);
        }

        public bool IsDataSourceOnline(BaseConnectionDataSource newDataSource)
        {
            return DataSourceManager.IsDataSourceOnline(newDataSource);
        }

        public bool IsEnterpriseDataSource(ConnectionEngine engine)
        {
            return DataSourceManager.IsEnterpriseDataSource(engine);
        }

        public bool MergeSessionTools(ConnectionEngine engine)
        {
            return DataSourceManager.MergeSessionTools(engine);
        }

        /// <summary>
        /// Whether the account settings migration runs is decided by the caller's flag, which is
        /// passed through unchanged.
        /// </summary>
        public void ProcessDataSourceSettingsPolicies(ConnectionEngine engine, bool doMyAccountSettingsMigration)
        {
            DataSourceManager.ProcessDataSourceSettingsPolicies(engine, doMyAccountSettingsMigration);
        }

        public void ProcessDataSourceSystemMessage(ConnectionEngine engine)
        {
            DataSourceManager.ProcessDataSourceSystemMessage(engine);
        }

        public void PromptVersionMismatchMessage(Guid dataSourceId)
        {
            DataSourceManager.PromptVersionMismatchMessage(dataSourceId);
        }

        public void SaveDataSourceSettings(ConnectionEngine engine, DataSourceSettings newDataSourceSettings)
        {
            DataSourceManager.SaveDataSourceSettings(engine, newDataSourceSettings);
        }

        public void SaveUserSettings(ConnectionEngine engine)
        {
            DataSourceManager.SaveUserSettings(engine);
        }

        public void SelectDataSource()
        {
            DataSourceManager.SelectDataSource();
        }

        /// <summary>
        /// The call is forwarded as-is, so any periodic work belongs to the manager, and calling it
        /// on any service instance has the same effect.
        /// </summary>
        public void Tick()
        {
            DataSourceManager.Tick();
        }

        public bool UpgradeDatabase(ConnectionEngine engine)
        {
            return DataSourceManager.UpgradeDatabase(engine);
        }

        public bool IsRemovedDataSource(ConnectionEngine engine)
        {
            return DataSourceManager.IsRemovedDataSource(engine);
        }
    }
}
