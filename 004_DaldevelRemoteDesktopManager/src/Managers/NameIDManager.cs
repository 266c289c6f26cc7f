using System;
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// A stable name for each entry type and kind, the same in every language: the entry kind, the type and the sub type.
    /// </summary>
    public static class NameIDManager
    {
        private static string Compose(string kind, Enum type, string connectionSubType)
        {
            return kind + type + (string.IsNullOrEmpty(connectionSubType) ? string.Empty : "." + connectionSubType);
        }

        public static string GetNameID(ConnectionType connectionType, string connectionSubType) => Compose("Session.", connectionType, connectionSubType);

        public static string GetNameID(CredentialResolverConnectionType connectionType, string connectionSubType) => Compose("Credential.", connectionType, connectionSubType);

        public static string GetNameID(DocumentConnectionType connectionType, string connectionSubType) => Compose("Document.", connectionType, connectionSubType);

        public static string GetNameID(GroupConnectionType connectionType, string connectionSubType) => Compose("Folder.", connectionType, connectionSubType);

        public static string GetNameID(DataEntryConnectionType connectionType, string connectionSubType) => Compose("Information.", connectionType, connectionSubType);

        public static string GetNameID(SyncConnectionType connectionType, string connectionSubType) => Compose("Sync.", connectionType, connectionSubType);
    }
}
