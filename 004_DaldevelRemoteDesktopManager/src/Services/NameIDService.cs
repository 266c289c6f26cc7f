/*
 * Turns a connection type plus a subtype string into a name identifier by forwarding to
 * NameIDManager. There is one overload for each of six connection-type enums, and the compiler
 * picks it from the argument's static type. Each overload passes both arguments through unchanged;
 * nothing is stored here.
 */
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Services
{
    public class NameIDService : INameIDService
    {
        public string ServiceName => "NameIDService";

        /// <summary>
        /// Every overload needs a NameIDManager overload for the same enum, so adding an enum type
        /// here means adding the matching manager overload too.
        /// </summary>
        public string GetNameID(CredentialResolverConnectionType connectionType, string connectionSubType)
        {
            return NameIDManager.GetNameID(connectionType, connectionSubType);
        }

        public string GetNameID(DocumentConnectionType connectionType, string connectionSubType)
        {
            return NameIDManager.GetNameID(connectionType, connectionSubType);
        }

        public string GetNameID(GroupConnectionType connectionType, string connectionSubType)
        {
            return NameIDManager.GetNameID(connectionType, connectionSubType);
        }

        public string GetNameID(DataEntryConnectionType connectionType, string connectionSubType)
        {
            return NameIDManager.GetNameID(connectionType, connectionSubType);
        }

        public string GetNameID(ConnectionType connectionType, string connectionSubType)
        {
            return NameIDManager.GetNameID(connectionType, connectionSubType);
        }

        public string GetNameID(SyncConnectionType connectionType, string connectionSubType)
        {
            return NameIDManager.GetNameID(connectionType, connectionSubType);
        }
    }
}
