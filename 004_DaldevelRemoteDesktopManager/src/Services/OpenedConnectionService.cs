/*
 * Tracks opened sessions through the static OpenedConnectionManager. The watcher and connection
 * lists, lookup, focus, close and update calls all forward to the manager unchanged.
 * HasOpenedConnection is the one member with its own logic: it checks a batch of connections by
 * calling IsOpened on each.
 */
using System;

using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Connectors.Results;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Services
{
    public class OpenedConnectionService : IOpenedConnectionService
    {
        public ConnectionWatcher[] ConnectionWatchers => OpenedConnectionManager.ConnectionWatchers;

        /// <summary>
        /// Read straight from the manager on every access; nothing is cached here.
        /// </summary>
        public bool IsCurrent => OpenedConnectionManager.IsCurrent;

        /// <summary>
        /// The last open session
        /// </summary>
        public Connection LastOpenConnection => OpenedConnectionManager.LastOpenConnection;

        public OpenedConnection[] OpenedConnections => OpenedConnectionManager.OpenedConnections;

        public string ServiceName => "OpenedConnectionService";

        public void AddOpenedConnection(ConnectionWatcher connectionWatcher)
        {
            OpenedConnectionManager.AddOpenedConnection(connectionWatcher);
        }

        public bool AllowMultipleConnection(Connection connection)
        {
            return OpenedConnectionManager.AllowMultipleConnection(connection);
        }

        public void ClearLastOpenConnection()
        {
            OpenedConnectionManager.ClearLastOpenConnection();
        }
        
        /// <summary>
        /// Closes by connection id within the given engine, as the manager does.
        /// </summary>
        public void Close(ConnectionEngine engine, Guid connectionId)
        {
            OpenedConnectionManager.Close(engine, connectionId);
        }

        /// <summary>
        /// Uses connection.Id to find the proper connection watcher
        /// </summary>
        public ConnectionWatcher Find(Guid id)
        {
            return OpenedConnectionManager.Find(id);
        }

        /// <summary>
        /// Uses connection.Id and connection.ConnectionType to find the proper connection watcher
        /// </summary>
        public ConnectionWatcher FindByConnectionType(Guid connectionID, ConnectionType connectionType)
        {
            return OpenedConnectionManager.FindByConnectionType(connectionID, connectionType);
        }

        /// <summary>
        /// The bool result comes straight from the manager's Focus for that id, type and group
        /// name.
        /// </summary>
        public bool Focus(Guid id, ConnectionType connectionType, string groupName)
        {
            return OpenedConnectionManager.Focus(id, connectionType, groupName);
        }

        public OpenedConnection[] GetOpenedConnections(ConnectionEngine engine)
        {
            return OpenedConnectionManager.GetOpenedConnections(engine);
        }

        /// <summary>
        /// The engine is passed by ref to EngineCurrencyManager.AssertNotNull before the loop, so
        /// the value used below is whatever that call leaves in it.
        /// </summary>
        public bool HasOpenedConnection(ConnectionEngine engine, Connection[] connections)
        {
            EngineCurrencyManager.AssertNotNull(ref engine, true);

            // Stops at the first opened connection. An empty array never enters the loop and
            // returns false.
            foreach (var connection in connections)
            {
                // IsOpened is called with its default checkForConnectionType of false.
                if (IsOpened(engine, connection))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// With checkForConnectionType true, the manager is asked to take the connection type into
        /// account as well.
        /// </summary>
        public bool IsOpened(ConnectionEngine engine, Connection connection, bool checkForConnectionType = false)
        {
            return OpenedConnectionManager.IsOpened(engine, connection, checkForConnectionType);
        }
        
        public void UpdateConnectionInfo(Connection connection)
        {
            OpenedConnectionManager.UpdateConnectionInfo(connection);
        }

        /// <summary>
        /// Refreshes the manager's opened-connection state; no arguments are passed and nothing is
        /// returned.
        /// </summary>
        public void UpdateOpenedConnections()
        {
            OpenedConnectionManager.UpdateOpenedConnections();
        }
    }
}
