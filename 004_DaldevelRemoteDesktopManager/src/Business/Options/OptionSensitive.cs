using System;
using System.Collections.Generic;
using System.Linq;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using System.Xml.Serialization;

namespace Daldevel.RemoteDesktopManager.Business.Options
{
    /// <summary>
    /// The options that hold secrets (the data sources, with their passwords), packed into the options file.
    /// </summary>
    [Serializable]
    public class OptionSensitive
    {
        private readonly List<BaseConnectionDataSource> dataSources = new List<BaseConnectionDataSource>();

        [XmlArrayItem(typeof(DaldevelOnlineDriveConnectionDataSource))]
        [XmlArrayItem(typeof(DropBoxConnectionDataSource))]
        [XmlArrayItem(typeof(FtpConnectionDataSource))]
        [XmlArrayItem(typeof(GoogleDriveConnectionDataSource))]
        [XmlArrayItem(typeof(HubConnectionDataSource))]
        [XmlArrayItem(typeof(HubPersonalConnectionDataSource))]
        [XmlArrayItem(typeof(MariaDBConnectionDataSource))]
        [XmlArrayItem(typeof(MySQLConnectionDataSource))]
        [XmlArrayItem(typeof(RDMOConnectionDataSource))]
        [XmlArrayItem(typeof(RDMSConnectionDataSource))]
        [XmlArrayItem(typeof(S3ConnectionDataSource))]
        [XmlArrayItem(typeof(SFTPConnectionDataSource))]
        [XmlArrayItem(typeof(SQLServerConnectionDataSource))]
        [XmlArrayItem(typeof(SQLiteConnectionDataSource))]
        [XmlArrayItem(typeof(WebConnectionDataSource))]
        [XmlArrayItem(typeof(WebDavConnectionDataSource))]
        [XmlArrayItem(typeof(XmlConnectionDataSource))]
        [XmlArray("DataSources")]
        public BaseConnectionDataSource[] DataSources
        {
            get { return dataSources.ToArray(); }
            set
            {
                dataSources.Clear();
                dataSources.AddRange(value ?? Array.Empty<BaseConnectionDataSource>());
            }
        }

        [XmlIgnore]
        public bool HasDataSources => dataSources.Count > 0;

        [XmlIgnore]
        public BaseConnectionDataSource FirstDataSource => dataSources.FirstOrDefault();

        /// <summary>
        /// What the Zoho Vault client remembers, one entry a name and account (name|identifier|obfuscated value).
        /// </summary>
        public List<string> ZohoVaultSecureStorageList { get; set; } = new List<string>();

        public void AddDataSource(BaseConnectionDataSource dataSource)
        {
            dataSources.Add(dataSource);
        }
    }

    /// <summary>
    /// Options kept apart from the main file: the system messages that the user chose not to see again, the GoToAssist
    /// refresh token of each entry, the entries whose events the user allowed to run.
    /// </summary>
    [Serializable]
    public class OptionExtension
    {
        public List<IgnoredSystemMessageInfo> IgnoredSystemMessageList { get; set; } = new List<IgnoredSystemMessageInfo>();

        /// <summary>
        /// The key files that the key agent loads at its start.
        /// </summary>
        public List<string> KeyAgentLoadedPrivateKeyFiles { get; set; } = new List<string>();

        [XmlIgnore]
        public IEnumerable<string> KeyAgentLoadedPrivateKeyFilesArray => KeyAgentLoadedPrivateKeyFiles.ToArray();

        /// <summary>
        /// The devices that 1Password remembers, one entry an account (identifier|obfuscated value).
        /// </summary>
        public List<string> OnePasswordWebRememberMeList { get; set; } = new List<string>();

        public Data.EventHash[] EventHash { get; set; } = Array.Empty<Data.EventHash>();

        public List<GoToAssistRefreshToken> GoToAssistRefreshTokens { get; set; } = new List<GoToAssistRefreshToken>();

        /// <summary>
        /// Keeps the entry's new refresh token in place of its last one, and saves.
        /// </summary>
        public void AddGoToAssistRefreshToken(Guid connectionID, string refreshToken)
        {
            GoToAssistRefreshTokens.RemoveAll(token => token.ConnectionID == connectionID);
            GoToAssistRefreshTokens.Add(new GoToAssistRefreshToken { ConnectionID = connectionID, RefreshToken = refreshToken });
            Managers.OptionManager.SaveOptionExtension();
        }
    }

    [Serializable]
    public class GoToAssistRefreshToken
    {
        public Guid ConnectionID { get; set; }

        public string RefreshToken { get; set; }
    }
}

namespace Daldevel.RemoteDesktopManager.Business.Options
{
    /// <summary>
    /// How the options are protected: the application password's hash, the second factors of the lock and this
    /// installation's local key, kept apart from the options that they unlock.
    /// </summary>
    [Serializable]
    public class OptionEncryption
    {
        public bool IsEncryptedByLock { get; set; }

        public byte[] LocalKeyStored { get; set; }

        public string Hash { get; set; }

        public string GoogleAuthenticatorKey { get; set; }

        public string Yubikey { get; set; }

        public string DuoAuthenticationAccountName { get; set; }
    }
}
