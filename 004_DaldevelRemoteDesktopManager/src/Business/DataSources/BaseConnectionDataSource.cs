using System;
using System.ComponentModel;
using System.Xml.Serialization;
using Daldevel.RemoteDesktopManager.DataProtection;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    /// <summary>
    /// Where the entries are kept. The options list the data sources; the one selected is opened by an engine.
    /// </summary>
    [Serializable]
    public abstract class BaseConnectionDataSource
    {
        protected BaseConnectionDataSource()
        {
            ID = Guid.NewGuid();
            Name = string.Empty;
        }

        public Guid ID { get; set; }

        [DefaultValue("")]
        public string Name { get; set; }

        [DefaultValue(false)]
        public bool IsDefault { get; set; }

        [DefaultValue(null)]
        public string DBID { get; set; }

        [DefaultValue(false)]
        public bool IsReadOnly { get; set; }

        [DefaultValue(DefaultBoolean.UseDefault)]
        public DefaultBoolean AllowCustomImage { get; set; } = DefaultBoolean.UseDefault;

        [XmlIgnore]
        public string IDString => ID.ToString();

        public string DuoApiHostname { get; set; }

        public string DuoIntegrationKey { get; set; }

        public string DuoSecretKey { get; set; }

        public string DuoUsername { get; set; }

        [XmlIgnore]
        public abstract DataSourceType DataSourceType { get; }

        [XmlIgnore]
        public ConnectionEngine Engine { get; internal set; }

        [XmlIgnore]
        public DataSourceContext Context { get; } = new DataSourceContext();

        [XmlIgnore]
        public DataSourceSecurity Security { get; } = new DataSourceSecurity();

        [XmlIgnore]
        public DataSourceOffline Offline { get; } = new DataSourceOffline();

        [XmlIgnore]
        public DataSourcePam Pam { get; } = new DataSourcePam();

        [XmlIgnore]
        public virtual DatabaseUpgrader Upgrader => null;

        [XmlIgnore]
        public bool AllowCustomImageDefaultValue => true;

        [XmlIgnore]
        public virtual bool IsAdvancedDataSource => false;

        [XmlIgnore]
        public virtual bool IsEnterpriseDataSource => false;

        [XmlIgnore]
        public virtual bool IsGlobalVaultSupported => false;

        [XmlIgnore]
        public bool IsDatabaseUpgradeSupported => Upgrader != null;

        [XmlIgnore]
        public virtual bool IsAutomaticDatabaseUpgradeSupported => true;

        [XmlIgnore]
        public virtual bool IsMajorVersionMismatch => false;

        [XmlIgnore]
        public virtual bool IsOffline => false;

        [XmlIgnore]
        public bool IsReady { get; protected set; }

        [XmlIgnore]
        public bool IsLogged => IsReady;

        [XmlIgnore]
        public bool IsRemoved { get; set; }

        [XmlIgnore]
        public string LastSystemMessage { get; set; }

        [XmlIgnore]
        public virtual bool MustResolveSensitiveProperties => false;

        [XmlIgnore]
        public virtual bool SupportPingOnline => false;

        /// <summary>
        /// Connects to the storage; <see cref="IsReady"/> tells whether it worked.
        /// </summary>
        public abstract void Open();

        public abstract Connection[] LoadConnections();

        public abstract void SaveConnection(Connection connection);

        public abstract void DeleteConnection(Connection connection);

        public abstract DataSourceSettings LoadDataSourceSettings();

        protected abstract void StoreDataSourceSettings(DataSourceSettings settings);

        public virtual bool PingOnline() => IsReady;

        public void SaveDataSourceSettings(DataSourceSettings settings)
        {
            StoreDataSourceSettings(settings);
            Context.DataSourceSettings = settings;
        }

        public virtual void DisableDataSourcePassword()
        {
            LogManager.LogInfo($"The data source {Name} may not keep its password.");
        }

        public virtual void Tick()
        {
        }

        public virtual void ResetUserCache()
        {
        }

        /// <summary>
        /// Entries are kept with their passwords in this storage: nothing is left to fetch.
        /// </summary>
        public virtual void ResolvePasswords(ConnectionEngine engine, Connection connection)
        {
        }

        public virtual void ResolvePasswords(Connection connection, AttachmentItem attachment)
        {
        }

        public virtual void ResolveSensitives(ConnectionEngine engine, Connection connection)
        {
        }

        public virtual string ResolvePasswordHistory(Connection connection, PasswordHistory passwordHistory) => passwordHistory?.Password ?? string.Empty;

        public virtual string ResolveSensitiveHistory(Connection connection, PasswordHistory passwordHistory) => passwordHistory?.Password ?? string.Empty;

        public override string ToString() => Name;
    }

    public class DataSourceContext
    {
        public bool AllowSendKeyPassword { get; set; } = true;

        public bool NeedsDBUpgrade { get; set; }

        public CustomSecurity CustomSecurity { get; set; }

        public DataSourceUserSettings UserSettings { get; set; } = new DataSourceUserSettings();

        public DataSourceSettings DataSourceSettings { get; set; } = new DataSourceSettings();
    }

    /// <summary>
    /// Users, roles and permissions of a data source: only the advanced data sources have them.
    /// </summary>
    public class DataSourceSecurity
    {
        public bool IsSupported { get; set; }

        public bool IsUserSettingsSupported { get; set; }

        public bool IsWebUISupported(SecurityManagementOpenMode mode) => false;

        public void SaveUserSettings()
        {
        }
    }

    /// <summary>
    /// The privileged access part of a Hub data source.
    /// </summary>
    public class HubPamSubDataSource
    {
        /// <summary>
        /// The entry that holds the default PowerShell settings of the privileged access scripts.
        /// </summary>
        public static readonly Guid DefaultPAMPowerShellSettingsId = new Guid("5C3F3A1E-2B7D-4E0A-9F61-0D8C4A2E7B11");
    }

    public class DataSourceOffline
    {
        public bool ClearOfflineOnLoad { get; set; }
    }

    public class DataSourcePam
    {
        public bool IsAdvancedPowerShellSettingsSupported { get; set; }
    }

    /// <summary>
    /// Brings a data source's database to the version that this program writes.
    /// </summary>
    public abstract class DatabaseUpgrader
    {
        public abstract int DatabaseVersion { get; }

        public abstract int CurrentVersion { get; }

        public bool IsUpgradeRequired => DatabaseVersion < CurrentVersion;

        public int UpgradeActionCount => Math.Max(0, CurrentVersion - DatabaseVersion);

        public abstract bool Upgrade();
    }

    /// <summary>
    /// A data source whose server or service can't be reached from here: it opens nothing and keeps nothing.
    /// </summary>
    [Serializable]
    public abstract class UnavailableConnectionDataSource : BaseConnectionDataSource
    {
        [DefaultValue(null)]
        public string Server { get; set; }

        [XmlIgnore]
        public override bool SupportPingOnline => true;

        [XmlIgnore]
        public override bool IsAdvancedDataSource => DataSourceType is DataSourceType.SQLServer or DataSourceType.DvlsSQLServer or DataSourceType.HubSqlServer or DataSourceType.Online;

        private string Unavailable => $"The {DataSourceType} data source {Name} is not available on this machine.";

        public override void Open()
        {
            IsReady = false;
            LogManager.LogError(Unavailable);
        }

        public override bool PingOnline() => false;

        public override Connection[] LoadConnections() => Array.Empty<Connection>();

        public override void SaveConnection(Connection connection) => throw new InvalidOperationException(Unavailable);

        public override void DeleteConnection(Connection connection) => throw new InvalidOperationException(Unavailable);

        public override DataSourceSettings LoadDataSourceSettings() => new DataSourceSettings();

        protected override void StoreDataSourceSettings(DataSourceSettings settings) => throw new InvalidOperationException(Unavailable);
    }
}
