using System;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The entry kinds that are not sessions (folders, credentials, documents...): their own type managers answer for them.
    /// </summary>
    public abstract class EntryTypeDescriptor : ConnectionTypeDescriptor
    {
        protected EntryTypeDescriptor(ConnectionType connectionType, string name)
            : base(connectionType, name)
        {
            SupportOpen = false;
            SupportBatchEdit = true;
        }
    }

    public class GroupTypeDescriptor : EntryTypeDescriptor
    {
        public GroupTypeDescriptor()
            : base(ConnectionType.Group, "Folder")
        {
            SupportCredentials = true;
            SupportHostRepository = true;
        }
    }

    public class RootTypeDescriptor : EntryTypeDescriptor
    {
        public RootTypeDescriptor()
            : base(ConnectionType.Root, "Root")
        {
            SupportBatchEdit = false;
        }
    }

    public class CredentialTypeDescriptor : EntryTypeDescriptor
    {
        public CredentialTypeDescriptor()
            : base(ConnectionType.Credential, "Credentials")
        {
            SupportCredentials = true;
        }
    }

    public class ConnectionDocumentTypeDescriptor : EntryTypeDescriptor
    {
        public ConnectionDocumentTypeDescriptor()
            : base(ConnectionType.Document, "Document")
        {
            SupportOpen = true;
            SupportEmbedded = true;
            SupportExternal = true;
        }
    }

    public class ContactDescriptor : EntryTypeDescriptor
    {
        public ContactDescriptor()
            : base(ConnectionType.Contact, "Contact")
        {
        }
    }

    public class DataEntryDescriptor : EntryTypeDescriptor
    {
        public DataEntryDescriptor()
            : base(ConnectionType.DataEntry, "Information")
        {
            SupportCredentials = true;
        }
    }

    public class SessionToolDescriptor : EntryTypeDescriptor
    {
        public SessionToolDescriptor()
            : base(ConnectionType.SessionTool, "Macro/Script/Tool")
        {
            SupportOpen = true;
        }
    }

    public class ConnectionSyncTypeDescriptor : EntryTypeDescriptor
    {
        public ConnectionSyncTypeDescriptor()
            : base(ConnectionType.ConnectionSync, "Synchronizer")
        {
            SupportOpen = true;
        }
    }

    public class TemplateGroupConnectionTypeDescriptor : EntryTypeDescriptor
    {
        public TemplateGroupConnectionTypeDescriptor()
            : base(ConnectionType.RibbonTemplateGroup, "Template Group")
        {
        }
    }

    public class RemoteAssistanceConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        public RemoteAssistanceConnectionTypeDescriptor()
            : base(ConnectionType.RemoteAssistance, "Remote Assistance")
        {
            IsDeprecated = true;
            SupportOpen = false;
        }
    }

    /// <summary>
    /// A session type that an add-on brings: the add-on's id is the sub type.
    /// </summary>
    public class AddOnConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        public AddOnConnectionTypeDescriptor(ISessionAddOn sessionAddOn)
            : base(ConnectionType.AddOn, sessionAddOn.Name)
        {
            SessionAddOn = sessionAddOn;
            ConnectionSubType = sessionAddOn.AddOnID.ToString();
            DefaultPort = sessionAddOn.DefaultPort;
            SupportEmbedded = true;
            SupportCredentials = true;
        }

        public ISessionAddOn SessionAddOn { get; }

        public override ConnectionTypeDescriptor NewInstance()
        {
            return new AddOnConnectionTypeDescriptor(SessionAddOn) { IsAddOn = IsAddOn };
        }
    }

    public interface ISessionAddOn
    {
        Guid AddOnID { get; }

        string Name { get; }

        int DefaultPort { get; }
    }
}
