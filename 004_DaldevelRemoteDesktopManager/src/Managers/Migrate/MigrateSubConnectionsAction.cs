using System.Linq;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.Utils;

namespace Daldevel.RemoteDesktopManager.Managers.Migrate
{
    /// <summary>
    /// Older versions kept an entry's sub-connections inside it; they are now entries of their own that name their parent.
    /// </summary>
    public class MigrateSubConnectionsAction : MigrateConnectionAction
    {
        public override string Name => "Sub-connections as entries";

        /// <summary>
        /// In a data source the sub-connections become entries of the parent's folder, saved beside it.
        /// </summary>
        public override bool Migrate(ConnectionEngine engine, Connection connection)
        {
            if (connection.SubConnections.IsNullOrEmpty())
            {
                return false;
            }
            foreach (Connection subConnection in Adopt(connection))
            {
                ConnectionManager.SaveConnection(engine, subConnection);
            }
            connection.SubConnections = null;
            return true;
        }

        private static Connection[] Adopt(Connection connection)
        {
            Connection[] subConnections = connection.SubConnections;
            foreach (Connection subConnection in subConnections)
            {
                subConnection.ParentID = connection.IDString;
                subConnection.Group = connection.Group;
            }
            return subConnections;
        }

        /// <summary>
        /// A template is kept in the options, not in a data source: its sub-connections stay in it, each naming the
        /// template as its parent. Returns the migrated template, or null when there was nothing to migrate.
        /// </summary>
        public static Connection MigrateTemplate(object engine, Connection connection)
        {
            if (connection.SubConnections.IsNullOrEmpty() || connection.SubConnections.All(s => s.ParentID == connection.IDString))
            {
                return null;
            }
            Connection migrated = connection.Copy();
            Adopt(migrated);
            return migrated;
        }
    }
}
