using System.Collections.Generic;
using System;
using System.ComponentModel;
using System.Linq;
using System.Xml.Serialization;

namespace Daldevel.RemoteDesktopManager.Business
{
    [Serializable]
    public class CredentialsConnection
    {
        [DefaultValue(CredentialResolverConnectionType.None)]
        public CredentialResolverConnectionType CredentialType { get; set; }

        [DefaultValue(null)]
        public string ConnectionSubType { get; set; }

        [DefaultValue(null)]
        public string UserName { get; set; }

        [DefaultValue(null)]
        public string Domain { get; set; }

        [DefaultValue(null)]
        public string Password { get; set; }

        [DefaultValue(false)]
        public bool PromptForPassword { get; set; }

        [DefaultValue(false)]
        public bool PromptForCredential { get; set; }

        [DefaultValue(null)]
        public string OTPKey { get; set; }

        [DefaultValue(0)]
        public int OTPTimeStep { get; set; }

        [DefaultValue(OTPCodeSize.Six)]
        public OTPCodeSize OTPCodeSize { get; set; }

        [DefaultValue(OTPHashAlgorithm.Sha1)]
        public OTPHashAlgorithm OTPHashAlgorithm { get; set; }

        [DefaultValue(null)]
        public string OTPQRCodeAccountName { get; set; }

        [DefaultValue(null)]
        public string OTPQRCodeApplicationName { get; set; }

        [DefaultValue(false)]
        public bool PrivateKeyAutomaticallyLoadToKeyAgent { get; set; }

        public DataPrivateKey PrivateKey { get; set; }

        public DataConnectionString ConnectionString { get; set; }

        [DefaultValue(false)]
        public bool OnePasswordAlwaysPromptForPassword { get; set; }

        [DefaultValue(null)]
        public string OnePasswordDatabase { get; set; }

        [DefaultValue(null)]
        public string OnePasswordDatabasePassword { get; set; }

        [DefaultValue(null)]
        public string OnePasswordName { get; set; }
    }

    [Serializable]
    public class DataEntryConnectionTypeInfo
    {
        public DataEntryConnectionType DataEntryConnectionType { get; set; }

        [DefaultValue(null)]
        public string SubConnectionType { get; set; }
    }

    [Serializable]
    public class DataEntryConnection
    {
        public DataEntryConnectionTypeInfo[] ConnectionTypeInfos { get; set; } = Array.Empty<DataEntryConnectionTypeInfo>();

        [XmlIgnore]
        public List<DataEntryConnectionTypeInfo> ConnectionTypes => ConnectionTypeInfos.ToList();

        [DefaultValue(null)]
        public string CredentialConnectionID { get; set; }

        [DefaultValue(null)]
        public string Host { get; set; }

        [DefaultValue(0)]
        public int Port { get; set; }

        [DefaultValue(null)]
        public string UserName { get; set; }

        [DefaultValue(null)]
        public string Domain { get; set; }

        [DefaultValue(null)]
        public string Password { get; set; }

        [DefaultValue(null)]
        public string Url { get; set; }

        [XmlIgnore]
        public string UrlMain => string.IsNullOrEmpty(Url) ? string.Empty : Url.Split(';')[0].Trim();

        [DefaultValue(true)]
        public bool WebEnableWebBrowserExtension { get; set; } = true;

        [DefaultValue(WebBrowserExtensionMode.Default)]
        public WebBrowserExtensionMode WebBrowserExtensionMode { get; set; }

        /// <summary>
        /// The control that submits the site's login form, when discovery finds none.
        /// </summary>
        [DefaultValue(null)]
        public string SubmitControlId { get; set; }

        public bool HasType(DataEntryConnectionType type)
        {
            return ConnectionTypeInfos.Any(info => info.DataEntryConnectionType == type);
        }
    }

    [Serializable]
    public class GroupConnection
    {
        [DefaultValue(GroupConnectionType.Folder)]
        public GroupConnectionType GroupType { get; set; }

        [DefaultValue(null)]
        public string ConnectionSubType { get; set; }

        [DefaultValue(false)]
        public bool IsCredendialOnly { get; set; }

        [DefaultValue(null)]
        public string Host { get; set; }

        [DefaultValue(null)]
        public string UserName { get; set; }

        [DefaultValue(null)]
        public string Domain { get; set; }

        [DefaultValue(null)]
        public string Password { get; set; }

        public DataConnectionString ConnectionString { get; set; }
    }

    [Serializable]
    public class ContactConnection
    {
        [DefaultValue(ContactConnectionType.Contact)]
        public ContactConnectionType ContactType { get; set; }

        [DefaultValue(null)]
        public string ConnectionSubType { get; set; }

        [DefaultValue(null)]
        public string Password { get; set; }
    }

    [Serializable]
    public class DocumentConnection
    {
        [DefaultValue(DocumentConnectionType.Unknown)]
        public DocumentConnectionType DocumentType { get; set; }

        [DefaultValue(null)]
        public string ConnectionSubType { get; set; }

        [DefaultValue(null)]
        public string FileName { get; set; }

        /// <summary>
        /// The document's content when it is kept in the entry rather than in the file that <see cref="FileName"/> names.
        /// </summary>
        public byte[] EmbeddedData { get; set; }

        /// <summary>
        /// The content is kept as an attachment of the entry in the data source.
        /// </summary>
        [DefaultValue(false)]
        public bool DataInAttachment { get; set; }
    }

    [Serializable]
    public class SessionToolConnection
    {
        [DefaultValue(SessionToolConnectionType.MacroScript)]
        public SessionToolConnectionType ConnectionType { get; set; }

        [DefaultValue(null)]
        public string ConnectionSubType { get; set; }
    }

    [Serializable]
    public class SyncConnection
    {
        [DefaultValue(SyncConnectionType.ActiveDirectory)]
        public SyncConnectionType SyncType { get; set; }

        [DefaultValue(null)]
        public string ConnectionSubType { get; set; }
    }

    [Serializable]
    public class VPNConnection
    {
        [DefaultValue(VPNApplication.None)]
        public VPNApplication Application { get; set; }

        [DefaultValue(null)]
        public string ApplicationSubType { get; set; }
    }

    [Serializable]
    public class PamConnection
    {
        [DefaultValue(PamConnectionType.Account)]
        public PamConnectionType PamType { get; set; }

        [DefaultValue(null)]
        public string ConnectionSubType { get; set; }

        [DefaultValue(null)]
        public string AnyIdentityTemplateID { get; set; }

        [DefaultValue(null)]
        public string UserName { get; set; }

        [DefaultValue(null)]
        public string Password { get; set; }
    }

    [Serializable]
    public class PortForward
    {
        public int SourcePort { get; set; }

        [DefaultValue(null)]
        public string DestinationHost { get; set; }

        public int DestinationPort { get; set; }
    }

    [Serializable]
    public class TerminalConnection
    {
        public PortForward[] PortForwards { get; set; } = Array.Empty<PortForward>();

        [DefaultValue(PrivateKeyType.NoKey)]
        public PrivateKeyType PrivateKeyType { get; set; }

        [DefaultValue(null)]
        public string PrivateKeyPath { get; set; }

        [DefaultValue(null)]
        public string PrivateKeyData { get; set; }

        [DefaultValue(null)]
        public string PrivateKeyPassPhrase { get; set; }
    }

    [Serializable]
    public class WebConnection
    {
        [DefaultValue(false)]
        public bool EnableWebBrowserExtension { get; set; }

        [DefaultValue(WebBrowserExtensionMode.Default)]
        public WebBrowserExtensionMode WebBrowserExtensionMode { get; set; }

        /// <summary>
        /// The control that submits the site's login form, when discovery finds none.
        /// </summary>
        [DefaultValue(null)]
        public string SubmitControlId { get; set; }
    }

    [Serializable]
    public class ConnectionSecurity
    {
        [DefaultValue(SecurityRoleOverride.Default)]
        public SecurityRoleOverride RoleOverride { get; set; }

        [DefaultValue(SecurityRoleOverride.Default)]
        public SecurityRoleOverride ViewOverride { get; set; }

        [DefaultValue(AllowOffline.Default)]
        public AllowOffline AllowOffline { get; set; }

        public ConnectionPermission[] Permissions { get; set; } = Array.Empty<ConnectionPermission>();
    }

    [Serializable]
    public class ConnectionPermission
    {
        [DefaultValue(null)]
        public string Right { get; set; }

        [DefaultValue(null)]
        public string Roles { get; set; }
    }

    [Serializable]
    public class RootConnection
    {
        [DefaultValue(0)]
        public int DataVersion { get; set; }
    }

    [Serializable]
    public class DataConnectionString
    {
        [DefaultValue(null)]
        public string ConnectionString { get; set; }

        [DefaultValue(ConnectionStringDataProviderType.SqlDataProvider)]
        public ConnectionStringDataProviderType DataProvider { get; set; }

        [DefaultValue(ConnectionStringDataSourceType.SqlDataSource)]
        public ConnectionStringDataSourceType DataSource { get; set; }
    }

    [Serializable]
    public class DataPrivateKey
    {
        [DefaultValue(PrivateKeyType.NoKey)]
        public PrivateKeyType PrivateKeyType { get; set; }

        [DefaultValue(null)]
        public string PrivateKeyFileName { get; set; }

        [DefaultValue(null)]
        public string PrivateKeyData { get; set; }

        [DefaultValue(null)]
        public string PrivateKeyPassPhrase { get; set; }
    }
}
