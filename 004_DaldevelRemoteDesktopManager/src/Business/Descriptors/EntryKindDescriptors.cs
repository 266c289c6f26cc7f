using System;
using System.Linq;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The kind of a non-session entry (a credential kind, a document kind...), named by its own enum and a sub type.
    /// </summary>
    public abstract class EntryKindDescriptor<TKind> : BaseConnectionTypeDescriptor where TKind : struct, Enum
    {
        protected EntryKindDescriptor(TKind kind, string name, string subType = null)
            : base(name)
        {
            Kind = kind;
            ConnectionSubType = subType;
        }

        public TKind Kind { get; }

        public TKind ConnectionType => Kind;

        public override ImagePaletteType PaletteType => Kind switch
        {
            CredentialResolverConnectionType => ImagePaletteType.Credential,
            DataEntryConnectionType => ImagePaletteType.DataEntry,
            GroupConnectionType => ImagePaletteType.Group,
            ContactConnectionType => ImagePaletteType.Contact,
            DocumentConnectionType => ImagePaletteType.Document,
            SessionToolConnectionType => ImagePaletteType.Tool,
            SyncConnectionType => ImagePaletteType.Sync,
            PamConnectionType => ImagePaletteType.Credential,
            _ => ImagePaletteType.Session
        };

        public bool IsOfType(TKind kind, string subType)
        {
            return kind.Equals(Kind) && (string.IsNullOrEmpty(ConnectionSubType)
                ? string.IsNullOrEmpty(subType)
                : string.Equals(ConnectionSubType, subType, StringComparison.OrdinalIgnoreCase));
        }

        public static TDescriptor Find<TDescriptor>(TDescriptor[] descriptors, TKind kind, string subType) where TDescriptor : EntryKindDescriptor<TKind>
        {
            return descriptors.FirstOrDefault(d => d.IsOfType(kind, subType)) ?? descriptors.FirstOrDefault(d => kind.Equals(d.Kind));
        }
    }

    public class CredentialResolverConnectionTypeDescriptor : EntryKindDescriptor<CredentialResolverConnectionType>
    {
        public CredentialResolverConnectionTypeDescriptor(CredentialResolverConnectionType kind, string name, bool supportPasswordHistory = false)
            : base(kind, name)
        {
            SupportPasswordHistory = supportPasswordHistory;
        }

        public bool SupportPasswordHistory { get; }
    }

    public class DataEntryConnectionTypeDescriptor : EntryKindDescriptor<DataEntryConnectionType>
    {
        public DataEntryConnectionTypeDescriptor(DataEntryConnectionType kind, string name, int defaultPort = 0)
            : base(kind, name)
        {
            DefaultPort = defaultPort;
        }

        public int DefaultPort { get; }
    }

    public class GroupConnectionTypeDescriptor : EntryKindDescriptor<GroupConnectionType>
    {
        public GroupConnectionTypeDescriptor(GroupConnectionType kind, string name)
            : base(kind, name)
        {
        }
    }

    public class ContactTypeDescriptor : EntryKindDescriptor<ContactConnectionType>
    {
        public ContactTypeDescriptor(ContactConnectionType kind, string name)
            : base(kind, name)
        {
        }
    }

    public class DocumentTypeDescriptor : EntryKindDescriptor<DocumentConnectionType>
    {
        public DocumentTypeDescriptor(DocumentConnectionType kind, string name, bool embedded, params string[] extensions)
            : base(kind, name)
        {
            SupportEmbedded = embedded;
            Extensions = extensions;
        }

        public bool SupportEmbedded { get; }

        public bool SupportExternal => true;

        public string[] Extensions { get; }
    }

    public class SessionToolTypeDescriptor : EntryKindDescriptor<SessionToolConnectionType>
    {
        public SessionToolTypeDescriptor(SessionToolConnectionType kind, string name)
            : base(kind, name)
        {
        }
    }

    public class SyncTypeDescriptor : EntryKindDescriptor<SyncConnectionType>
    {
        public SyncTypeDescriptor(SyncConnectionType kind, string name)
            : base(kind, name)
        {
        }
    }

    public class PamTypeDescriptor : EntryKindDescriptor<PamConnectionType>
    {
        public PamTypeDescriptor(PamConnectionType kind, string name, string subType = null)
            : base(kind, name, subType)
        {
        }
    }
}
