using System;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;

namespace Daldevel.RemoteDesktopManager.Services
{
    public interface IService
    {
        string ServiceName { get; }
    }

    public class DataSourceChangedEventArgs : EventArgs
    {
        public DataSourceChangedEventArgs(BaseConnectionDataSource dataSource)
        {
            DataSource = dataSource;
        }

        public BaseConnectionDataSource DataSource { get; }
    }

    public class DataSourceChangingEventArgs : EventArgs
    {
        public DataSourceChangingEventArgs(BaseConnectionDataSource currentDataSource, BaseConnectionDataSource newDataSource)
        {
            CurrentDataSource = currentDataSource;
            NewDataSource = newDataSource;
        }

        public BaseConnectionDataSource CurrentDataSource { get; }

        public BaseConnectionDataSource NewDataSource { get; }
    }

    public interface IDataSourceService : IService
    {
        delegate void DataSourceChangedEventHandler(BaseConnectionDataSource sender, DataSourceChangedEventArgs e);

        delegate void DataSourceChangingEventHandler(BaseConnectionDataSource sender, DataSourceChangingEventArgs e);

        event DataSourceChangedEventHandler DataSourceChanged;

        event DataSourceChangingEventHandler DataSourceChanging;

        BaseConnectionDataSource[] DataSources { get; }

        BaseConnectionDataSource GetDefaultDataSource();

        BaseConnectionDataSource FindDataSource(Guid id);
    }

    public interface IDataSourceTypeService : IService
    {
        BaseConnectionDataSource[] DataSourceTypes { get; }

        void RegisterDataSource(BaseConnectionDataSource dataSource);
    }

    public interface IBaseConnectionTypeService : IService
    {
        IConnectionTypeDescriptor[] Descriptors { get; }
    }

    public interface IBaseConnectionTypeService<TType, TDescriptor> : IBaseConnectionTypeService where TDescriptor : IConnectionTypeDescriptor
    {
        new TDescriptor[] Descriptors { get; }

        TDescriptor Find(ConnectionEngine engine, Connection connection);

        TDescriptor Find(ConnectionEngine engine, TType connectionType, string connectionSubType);
    }

    public interface IDocumentTypeService : IService
    {
        string PrepareDocument(ConnectionEngine engine, Connection connection, bool tempDocumentReadOnly = true);
    }

    public interface INameIDService : IService
    {
        string GetNameID(ConnectionType connectionType, string connectionSubType);
    }

    public interface IMigrationConnectionService : IService
    {
        bool MigrateDataSource(ConnectionEngine engine);
    }

    // Security and integrations: CyberArk AIM, domains, network
    public interface ICyberArkAimService : IService
    {
        CyberArkAimPassword GetPassword(ConnectionEngine engine, CyberArkAimParameter parameters);
    }

    public interface IDomainService : IService
    {
        bool ContainsDomain(string username);

        string EnsureDomain(string userName, string domain);

        string GetDomain(string userName);

        string GetUserFullName(string domain, string username);

        bool SplitDomainAndUserName(string userName, out string splitUserName, out string splitDomain);

        string TrimDomain(string userName);
    }

    /// <summary>
    /// Tells whether a host can be reached, now and on each change, until disposed.
    /// </summary>
    public interface INetworkReachabilityObserver : IDisposable
    {
        bool IsReachable { get; }
    }

    public interface INetworkService : IService
    {
        string GetIPv4Address(string networkInterface);

        string GetPrimaryIPv4Address();

        string GetPrimaryNetworkInterface();

        INetworkReachabilityObserver CreateNetworkReachabilityObserver(string host, Action<bool> reachabilityChanged);
    }

    // Security and integrations: key agent, keychain, password managers, two-factor, lock
    public interface ILockService : IService
    {
        bool CanLockApplication { get; }

        bool CanLockWithApplicationPassword { get; }

        bool CanLockWithDuo { get; }

        bool CanLockWithGoogleAuthenticator { get; }

        bool CanLockWithWindowsPassword { get; }

        bool CanLockWithYubikey { get; }

        string GoogleAuthenticatorKey { get; set; }

        string IntegratedValue { get; }

        bool IsLocked { get; }

        bool ProtectWithFingerprint { get; set; }

        string Yubikey { get; set; }

        string DuoAuthenticationAccountName { get; set; }

        void ClearApplicationLogon();

        void DisconnectDataSource(ConnectionEngine engine, AutoDisconnectState state);

        bool EnsureApplicationUnlocked(string password, bool localKeyAlreadyObtained = false);

        bool EnsureDataSourceUnlockedTwoFactor(ConnectionEngine engine, TwoFactorInfo mfaInfo);

        bool EnsureDataSourceUnlockedTwoFactorLegacy(ConnectionEngine engine);

        void EnsureLockedIfNeeded();

        void Lock(bool minimize, bool isAutomatic = false);

        void SaveApplicationLogon(string password, int nIterations = 1000);

        void SaveIntegratedFlag();
    }

    public interface IOnePasswordService : IService
    {
        PasswordManagerAccess.OnePassword.VaultInfo[] Vaults { get; }

        OnePasswordManagement.Keychain GetKeyChain(ConnectionEngine engine, string databaseName);

        OnePasswordManagement.Keychain GetKeyChain(ConnectionEngine engine, string databaseName, string password);

        OnePasswordManagement.Keychain GetKeyChain(ConnectionEngine engine, CredentialsConnection credentialsConnection);

        OnePasswordManagement.KeychainItem SelectOnePasswordEntry(ConnectionEngine engine, CredentialsConnection credentialConnection);

        PasswordManagerAccess.OnePassword.Session Initialize(ConnectionEngine engine, string username, string password, string accountKey, string uuid, string url, OnePasswordLoginMethod loginMethod);

        PasswordManagerAccess.OnePassword.Session Initialize(ConnectionEngine engine, string username, string password, string accountKey, string uuid, OnePasswordWebEndpoint endpoint, OnePasswordLoginMethod loginMethod);
    }
}

// Entry actions
namespace Daldevel.RemoteDesktopManager.Services
{
    using Daldevel.Drawing;
    using Daldevel.RemoteDesktopManager.Business;
    using Daldevel.RemoteDesktopManager.Common;

    public interface ISvgConverterService
    {
        Image Convert(string svgText, string name, int size);

        Image ApplyEffect(Image image, Color palette, ImageEffect effect);
    }

    public interface ICustomImageService : IService
    {
        string GetCustomImageColorHex(string imageName);

        Image LoadCustomLargeImage(string imageName);

        Image LoadCustomSmallImage(string imageName);

        void SaveImage(ConnectionEngine engine, Connection connection, bool cacheOnly = false);
    }

    public interface IDataEntryConnectionTypeService : IBaseConnectionTypeService<DataEntryConnectionType, DataEntryConnectionTypeDescriptor>
    {
        Connection CreateConnection(ConnectionEngine engine, DataEntryConnectionType connectionType);

        ConnectionDisplayMode GetDataEntryDisplayMode(ConnectionDisplayMode displayMode);

        ConnectionCustomAction[] GetEnabledClipboardCustomAction(ConnectionEngine engine, Connection connection);

        string GetTypeID(DataEntryConnectionType connectionType, string connectionSubType);

        void TouchCopyPassword(ConnectionEngine engine, Connection connection, OpenSessionComment prompt, string description);

        void TouchCopyUserName(ConnectionEngine engine, Connection connection, OpenSessionComment prompt, string description);

        void TouchViewPassword(ConnectionEngine engine, Connection connection, OpenSessionComment prompt, string description = "");
    }

    public interface IOpenedConnectionService : IService
    {
        ConnectionWatcher[] ConnectionWatchers { get; }

        OpenedConnection[] OpenedConnections { get; }

        Connection LastOpenConnection { get; }

        void AddOpenedConnection(ConnectionWatcher connectionWatcher);

        ConnectionWatcher Find(Guid id);

        bool IsOpened(ConnectionEngine engine, Connection connection, bool checkForConnectionType = false);

        void Close(ConnectionEngine engine, Guid connectionId);
    }
}
