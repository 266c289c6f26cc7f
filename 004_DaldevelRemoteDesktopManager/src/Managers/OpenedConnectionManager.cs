using System;
using System.Collections.Generic;
using System.Linq;
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// The sessions opened in this program, with the list of them that the program shows.
    /// </summary>
    public static class OpenedConnectionManager
    {
        private static readonly List<ConnectionWatcher> watchers = new List<ConnectionWatcher>();
        private static OpenedConnection[] openedConnections = Array.Empty<OpenedConnection>();

        public static ConnectionWatcher[] ConnectionWatchers
        {
            get
            {
                lock (watchers)
                {
                    return watchers.ToArray();
                }
            }
        }

        /// <summary>
        /// Whether the list of opened sessions is up to date with the sessions.
        /// </summary>
        public static bool IsCurrent { get; private set; } = true;

        public static Connection LastOpenConnection { get; private set; }

        public static OpenedConnection[] OpenedConnections => openedConnections;

        public static void AddOpenedConnection(ConnectionWatcher connectionWatcher)
        {
            lock (watchers)
            {
                watchers.Add(connectionWatcher);
            }
            connectionWatcher.Closed += (sender, e) =>
            {
                lock (watchers)
                {
                    watchers.Remove(connectionWatcher);
                }
                IsCurrent = false;
            };
            LastOpenConnection = connectionWatcher.Connection;
            IsCurrent = false;
        }

        public static bool AllowMultipleConnection(Connection connection)
        {
            return connection != null && (OptionManager.Options.AllowMultipleConnectionPerSession || !connection.IsSessionType(false));
        }

        public static void ClearLastOpenConnection()
        {
            LastOpenConnection = null;
        }

        public static void Close(ConnectionEngine engine, Guid connectionId)
        {
            foreach (ConnectionWatcher watcher in ConnectionWatchers.Where(x => x.ConnectionID == connectionId))
            {
                watcher.Close();
            }
        }

        public static ConnectionWatcher Find(Guid id)
        {
            return ConnectionWatchers.FirstOrDefault(x => x.ConnectionID == id);
        }

        public static ConnectionWatcher FindByConnectionType(Guid connectionID, ConnectionType connectionType)
        {
            return ConnectionWatchers.FirstOrDefault(x => x.ConnectionID == connectionID && x.ConnectionType == connectionType);
        }

        /// <summary>
        /// Brings the session forward; sessions shown in a tab of a folder are found by the folder's name too.
        /// </summary>
        public static bool Focus(Guid id, ConnectionType connectionType, string groupName)
        {
            ConnectionWatcher watcher = FindByConnectionType(id, connectionType)
                ?? ConnectionWatchers.FirstOrDefault(x => !string.IsNullOrEmpty(groupName) && x.Connection.Group == groupName && x.ConnectionType == connectionType);
            if (watcher == null)
            {
                return false;
            }
            LastOpenConnection = watcher.Connection;
            return true;
        }

        public static OpenedConnection[] GetOpenedConnections(ConnectionEngine engine)
        {
            string dataSourceID = engine?.DataSource?.IDString;
            return ConnectionWatchers.Where(x => dataSourceID == null || x.DataSourceID == dataSourceID).Select(x => new OpenedConnection(x)).ToArray();
        }

        public static bool IsOpened(ConnectionEngine engine, Connection connection, bool checkForConnectionType = false)
        {
            if (connection == null)
            {
                return false;
            }
            return (checkForConnectionType ? FindByConnectionType(connection.ID, connection.ConnectionType) : Find(connection.ID)) != null;
        }

        public static void UpdateConnectionInfo(Connection connection)
        {
            foreach (ConnectionWatcher watcher in ConnectionWatchers.Where(x => x.ConnectionID == connection.ID))
            {
                watcher.UpdateConnection(connection);
            }
            IsCurrent = false;
        }

        public static void UpdateOpenedConnections()
        {
            openedConnections = ConnectionWatchers.Select(x => new OpenedConnection(x)).ToArray();
            IsCurrent = true;
        }
    }
}
