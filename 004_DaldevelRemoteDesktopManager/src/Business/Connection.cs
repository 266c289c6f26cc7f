using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace Daldevel.RemoteDesktopManager.Business
{
    [Serializable]
    public class Connection
    {
        public const string InheritedID = "{1B2E5A37-5E36-4F5A-9E44-6A3F2B3C0001}";
        public const string ParentCredentialID = "{1B2E5A37-5E36-4F5A-9E44-6A3F2B3C0002}";
        public const string StaticLocalCredentialID = "{1B2E5A37-5E36-4F5A-9E44-6A3F2B3C0003}";
        public const string StaticPersonalCredentialMyselfID = "{1B2E5A37-5E36-4F5A-9E44-6A3F2B3C0004}";
        public const string StaticPersonalCredentialChoiceID = "{1B2E5A37-5E36-4F5A-9E44-6A3F2B3C0005}";
        public const string StaticNoneCredentialID = "{1B2E5A37-5E36-4F5A-9E44-6A3F2B3C0006}";
        public const string StaticPersonalCredentialVariableID = "{1B2E5A37-5E36-4F5A-9E44-6A3F2B3C0007}";
        public const string StaticPAMCredentialID = "{1B2E5A37-5E36-4F5A-9E44-6A3F2B3C0008}";
        public const string StaticMyPrivilegedAccountPrivilegedPasswordID = "{1B2E5A37-5E36-4F5A-9E44-6A3F2B3C0009}";
        public const string StaticLinkedHostCredentialID = "{1B2E5A37-5E36-4F5A-9E44-6A3F2B3C000A}";

        private static readonly string[] staticCredentialIDs =
        {
            InheritedID, ParentCredentialID, StaticLocalCredentialID, StaticPersonalCredentialMyselfID, StaticPersonalCredentialChoiceID,
            StaticNoneCredentialID, StaticPersonalCredentialVariableID, StaticPAMCredentialID, StaticMyPrivilegedAccountPrivilegedPasswordID,
            StaticLinkedHostCredentialID
        };

        private static XmlSerializer serializer;

        private string group = string.Empty;
        private string groupMain;

        public Connection()
        {
            ID = Guid.NewGuid();
            Name = string.Empty;
        }

        public Guid ID { get; set; }

        [XmlIgnore]
        public string IDString => ID.ToString();

        [DefaultValue("")]
        public string Name { get; set; }

        [DefaultValue(false)]
        public bool LocalTemplate { get; set; }

        [DefaultValue(ConnectionType.Undefined)]
        public ConnectionType ConnectionType { get; set; }

        [DefaultValue(null)]
        public string ConnectionSubType { get; set; }

        [DefaultValue(0)]
        public int SubMode { get; set; }

        /// <summary>
        /// The folders of the entry, several joined by ';'. A folder entry holds its own path.
        /// </summary>
        [DefaultValue("")]
        public string Group
        {
            get { return group; }
            set
            {
                group = value ?? string.Empty;
                if (groupMain != null && !Groups.Contains(groupMain))
                {
                    groupMain = null;
                }
            }
        }

        [XmlIgnore]
        public string[] Groups => group.Split(';', StringSplitOptions.RemoveEmptyEntries);

        [XmlIgnore]
        public string GroupMain => groupMain ?? Groups.FirstOrDefault() ?? string.Empty;

        [XmlIgnore]
        public string ParentGroupName
        {
            get
            {
                string main = GroupMain.TrimEnd('\\');
                if (!IsGroupType(false))
                {
                    return main;
                }
                int index = main.LastIndexOf('\\');
                return index < 0 ? string.Empty : main.Substring(0, index);
            }
        }

        [DefaultValue(null)]
        public string ParentID { get; set; }

        [XmlIgnore]
        public bool IsSubConnection => !string.IsNullOrEmpty(ParentID);

        [XmlIgnore]
        public object Tag { get; set; }

        [DefaultValue(0)]
        public int SortPriority { get; set; }

        [DefaultValue(OfflineAction.None)]
        public OfflineAction OfflineAction { get; set; }

        [XmlIgnore]
        public bool IsGlobal { get; set; }

        [DefaultValue(HostSourceMode.NoHostSource)]
        public HostSourceMode HostSourceMode { get; set; }

        /// <summary>
        /// The host (or host:port) of the session types that have one.
        /// </summary>
        [DefaultValue(null)]
        public string Url { get; set; }

        /// <summary>
        /// The address of a web entry, which it keeps as its Url.
        /// </summary>
        [XmlIgnore]
        public string WebBrowserUrl
        {
            get => Url;
            set => Url = value;
        }

        [DefaultValue(0)]
        public int HostPort { get; set; }

        [XmlIgnore]
        public string Host
        {
            get
            {
                ConnectionTypeDescriptor.SplitHost(Url, out string host, out _);
                return host;
            }
        }

        /// <summary>
        /// The passwords that the entry had before, the latest first.
        /// </summary>
        [XmlArrayItem("PasswordHistory")]
        public DataProtection.PasswordHistory[] PasswordHistory { get; set; }

        [DefaultValue(null)]
        public string CredentialConnectionID { get; set; }

        [DefaultValue(null)]
        public string CredentialDynamicValue { get; set; }

        [DefaultValue(null)]
        public string CredentialPrivateVaultSearchString { get; set; }

        [DefaultValue(null)]
        public string PersonalConnectionID { get; set; }

        [DefaultValue(false)]
        public bool PromptCredentials { get; set; }

        [DefaultValue(false)]
        public bool AllowPasswordVariable { get; set; }

        [DefaultValue(null)]
        public string Parameter { get; set; }

        public CredentialsConnection Credentials { get; set; } = new CredentialsConnection();

        public DataEntryConnection DataEntry { get; set; } = new DataEntryConnection();

        public GroupConnection GroupDetails { get; set; } = new GroupConnection();

        public ContactConnection MetaInformation { get; set; } = new ContactConnection();

        public DocumentConnection Document { get; set; } = new DocumentConnection();

        public SessionToolConnection Tools { get; set; } = new SessionToolConnection();

        public SyncConnection Sync { get; set; } = new SyncConnection();

        public VPNConnection VPN { get; set; } = new VPNConnection();

        public PamConnection PAM { get; set; } = new PamConnection();

        public PamConnection PAMProvider { get; set; } = new PamConnection();

        public TerminalConnection Terminal { get; set; } = new TerminalConnection();

        public WebConnection Web { get; set; } = new WebConnection();

        public DataConnectionString DataConnectionString { get; set; } = new DataConnectionString();

        public ConnectionSecurity Security { get; set; } = new ConnectionSecurity();

        public ConnectionEvents Events { get; set; } = new ConnectionEvents();

        /// <summary>
        /// The entry's own image: "[palette]" or "[palette;accent]" colours the default image of its type, any other
        /// name is one of the custom images (CustomImageManager).
        /// </summary>
        [DefaultValue(null)]
        public string ImageName { get; set; }

        /// <summary>
        /// An image of the entry's own (PNG, ICO, JPEG or SVG bytes).
        /// </summary>
        [DefaultValue(null)]
        public byte[] Image { get; set; }

        [XmlIgnore]
        public bool HasImage => Image != null && Image.Length > 0;

        [XmlIgnore]
        public string ImageMD5 => HasImage ? Convert.ToHexString(System.Security.Cryptography.MD5.HashData(Image)) : ImageName;

        /// <summary>
        /// The custom image of the data source's library that the entry links to.
        /// </summary>
        [DefaultValue(null)]
        public string CustomImageID { get; set; }

        [XmlIgnore]
        public bool HasLinkedImage => !string.IsNullOrEmpty(CustomImageID);

        /// <summary>
        /// Of the root entry: what the entries may do at their events that run commands, when the data source leaves it to the root.
        /// </summary>
        [DefaultValue(RiskyEvents.Unspecified)]
        public RiskyEvents RiskyEvents { get; set; }

        /// <summary>
        /// The host's network card, woken by Wake-on-LAN before connecting.
        /// </summary>
        [DefaultValue(null)]
        public string MACAddress { get; set; }

        [DefaultValue("255.255.255.255")]
        public string WakeOnLanBroadcastAddress { get; set; } = "255.255.255.255";

        [DefaultValue(9)]
        public int WakeOnLanPort { get; set; } = 9;

        public RootConnection Root { get; set; }

        /// <summary>
        /// The sub-connections that older versions kept inside the entry (now entries of their own, see <see cref="ParentID"/>).
        /// </summary>
        [XmlArrayItem("Connection")]
        public Connection[] SubConnections { get; set; }

        private static XmlSerializer Serializer => serializer ??= new XmlSerializer(typeof(Connection));

        public static bool IsStaticCredentialID(string id)
        {
            return !string.IsNullOrEmpty(id) && staticCredentialIDs.Contains(id, StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The path of each folder from the top down to the one given: "a\b" gives "a" and "a\b".
        /// </summary>
        public static string[] SplitGroup(string group)
        {
            if (string.IsNullOrEmpty(group))
            {
                return Array.Empty<string>();
            }

            var result = new List<string>();
            string current = null;
            foreach (string part in group.Trim('\\').Split('\\'))
            {
                current = current is null ? part : current + "\\" + part;
                result.Add(current);
            }
            return result.ToArray();
        }

        public void ResetGroupMain(string newGroupMain)
        {
            groupMain = string.IsNullOrEmpty(newGroupMain) ? null : newGroupMain;
        }

        public bool IsGroupType(bool includeRoot)
        {
            return ConnectionType == ConnectionType.Group || (includeRoot && ConnectionType == ConnectionType.Root);
        }

        public bool IsCredentialType(bool includeGroups)
        {
            return ConnectionType == ConnectionType.Credential || (includeGroups && IsGroupType(false) && GroupDetails.IsCredendialOnly);
        }

        public bool IsDataEntryType(bool includeGroups)
        {
            return ConnectionType == ConnectionType.DataEntry;
        }

        public bool IsSessionType(bool includeGroups)
        {
            return Managers.ConnectionDefinitionManager.IsSessionType(ConnectionType);
        }

        /// <summary>
        /// A deep copy. <paramref name="keepID"/> keeps the identity (a move), otherwise the copy is a new entry;
        /// <paramref name="keepParent"/> keeps the link to the parent entry of a sub-connection.
        /// </summary>
        public Connection Clone(bool keepID, bool keepParent)
        {
            Connection clone = Copy();
            if (!keepID)
            {
                clone.ID = Guid.NewGuid();
            }
            if (!keepParent)
            {
                clone.ParentID = null;
            }
            clone.Tag = Tag;
            return clone;
        }

        public Connection Copy()
        {
            using var stream = new MemoryStream();
            Serializer.Serialize(stream, this);
            stream.Position = 0;
            var copy = (Connection)Serializer.Deserialize(stream);
            copy.groupMain = groupMain;
            copy.IsGlobal = IsGlobal;
            return copy;
        }

        [XmlIgnore]
        public IEnumerable<Connection> Children => SubConnections ?? Enumerable.Empty<Connection>();

        public string GetNameFormatted(ConnectionEngine engine)
        {
            return Managers.VariableManager.ReplaceVariables(engine, Name, this);
        }

        public void ClearPasswordHistory()
        {
            PasswordHistory = null;
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
