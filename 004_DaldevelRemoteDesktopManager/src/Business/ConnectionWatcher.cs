using System;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// An opened session of an entry, from its opening until it closes.
    /// </summary>
    public class ConnectionWatcher
    {
        public ConnectionWatcher(ConnectionEngine engine, Connection connection)
        {
            Engine = engine;
            Connection = connection;
            DataSourceID = engine?.DataSource?.IDString;
            OpenedDate = DateTime.Now;
        }

        public event EventHandler Closed;

        public ConnectionEngine Engine { get; }

        public Connection Connection { get; private set; }

        public Guid ConnectionID => Connection.ID;

        public ConnectionType ConnectionType => Connection.ConnectionType;

        public string DataSourceID { get; }

        public DateTime OpenedDate { get; }

        public bool IsClosed { get; private set; }

        /// <summary>
        /// The built-in terminal of the session, for the sessions that have one.
        /// </summary>
        public Daldevel.Protocols.Xterm Terminal { get; set; }

        public void UpdateConnection(Connection connection)
        {
            Connection = connection;
        }

        public void Close()
        {
            if (IsClosed)
            {
                return;
            }
            IsClosed = true;
            Closed?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// What the list of opened sessions shows of one of them.
    /// </summary>
    public class OpenedConnection
    {
        public OpenedConnection(ConnectionWatcher watcher)
        {
            ConnectionID = watcher.ConnectionID;
            Name = watcher.Connection.Name;
            Group = watcher.Connection.Group;
            ConnectionType = watcher.ConnectionType;
            DataSourceID = watcher.DataSourceID;
            OpenedDate = watcher.OpenedDate;
        }

        public Guid ConnectionID { get; }

        public string Name { get; }

        public string Group { get; }

        public ConnectionType ConnectionType { get; }

        public string DataSourceID { get; }

        public DateTime OpenedDate { get; }
    }
}
