using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager
{
    public interface IConnectionEngine
    {
        BaseConnectionDataSource DataSource { get; }

        Connection[] Connections { get; }
    }

    /// <summary>
    /// A place entries come from (the tree of a vault, a search result).
    /// </summary>
    public interface IConnectionSource
    {
        Connection[] CurrentConnections { get; }
    }

    /// <summary>
    /// The entries of one data source, loaded in memory, with the lookups the managers make on them.
    /// </summary>
    public class ConnectionEngine : IConnectionEngine
    {
        private readonly object sync = new object();
        private List<Connection> connections = new List<Connection>();
        private DataSourceSettings dataSourceSettings;

        public ConnectionEngine(BaseConnectionDataSource dataSource)
        {
            DataSource = dataSource;
            Descriptor = new ConnectionEngineDescriptor(this);
            Security = new ConnectionEngineSecurity(this);
            Role = new ConnectionEngineRole();
            Context = new ConnectionEngineContext();
            if (dataSource != null)
            {
                dataSource.Engine = this;
            }
        }

        public BaseConnectionDataSource DataSource { get; }

        public ConnectionEngineDescriptor Descriptor { get; }

        public ConnectionEngineSecurity Security { get; }

        public ConnectionEngineRole Role { get; }

        public ConnectionEngineContext Context { get; }

        public VaultMode VaultMode { get; set; } = VaultMode.Normal;

        public bool IsGlobal => VaultMode == VaultMode.Global;

        public bool IsOffline => DataSource?.IsOffline == true;

        public ConnectionEngine SharedEngine => this;

        public ConnectionEngine UserEngine => this;

        public ConnectionEngine GlobalEngine => this;

        public Connection RootConnection { get; private set; }

        public bool HasRootConnection => RootConnection != null;

        public bool IsDataSourceSettingsLoaded => dataSourceSettings != null;

        public DataSourceSettings DataSourceSettings
        {
            get { return dataSourceSettings ??= DataSource?.LoadDataSourceSettings() ?? new DataSourceSettings(); }
            internal set { dataSourceSettings = value; }
        }

        public Connection[] Connections
        {
            get
            {
                lock (sync)
                {
                    return connections.ToArray();
                }
            }
        }

        public Connection[] Credentials => Connections.Where(c => c.ConnectionType == ConnectionType.Credential).ToArray();

        /// <summary>
        /// Reads the entries and the settings from the data source.
        /// </summary>
        public void Load()
        {
            Connection[] loaded = DataSource?.LoadConnections() ?? Array.Empty<Connection>();
            lock (sync)
            {
                connections = loaded.Where(c => c.ConnectionType != ConnectionType.Root).ToList();
                RootConnection = loaded.FirstOrDefault(c => c.ConnectionType == ConnectionType.Root)
                    ?? new Connection { ConnectionType = ConnectionType.Root, Name = DataSource?.Name ?? string.Empty, Root = new RootConnection() };
            }
            dataSourceSettings = DataSource?.LoadDataSourceSettings();
        }

        internal void Store(Connection connection)
        {
            lock (sync)
            {
                int index = connections.FindIndex(c => c.ID == connection.ID);
                if (index >= 0)
                {
                    connections[index] = connection;
                }
                else
                {
                    connections.Add(connection);
                }
            }
        }

        internal bool Forget(Connection connection)
        {
            lock (sync)
            {
                return connections.RemoveAll(c => c.ID == connection.ID) > 0;
            }
        }

        public Connection FindConnection(Guid id)
        {
            lock (sync)
            {
                return connections.Find(c => c.ID == id);
            }
        }

        public Connection FindConnection(string id)
        {
            return Guid.TryParse(id, out Guid guid) ? FindConnection(guid) : null;
        }

        public (ConnectionEngine engine, Connection connection) FindConnectionEx(Guid id)
        {
            return (this, FindConnection(id));
        }

        public (ConnectionEngine engine, Connection connection) FindConnectionEx(string id, bool includeGlobal = true)
        {
            return (this, FindConnection(id));
        }

        /// <summary>
        /// The folder entry of a folder path (case-insensitive), or null when the folder has none.
        /// </summary>
        public Connection FindConnectionGroup(string group, bool ignoreCase)
        {
            if (string.IsNullOrEmpty(group))
            {
                return null;
            }
            StringComparison comparison = ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
            group = group.Trim('\\');
            return Connections.FirstOrDefault(c => c.ConnectionType == ConnectionType.Group && string.Equals(c.Group.Trim('\\'), group, comparison));
        }

        /// <summary>
        /// The entries in a folder and its subfolders, the folder's own entry included unless <paramref name="excludeGroup"/>.
        /// </summary>
        public Connection[] FindConnectionsInGroup(string group, bool excludeGroup = false, string filter = "")
        {
            string prefix = (group ?? string.Empty).Trim('\\');
            IEnumerable<Connection> result = Connections.Where(c => c.Groups.Any(g =>
                prefix.Length == 0 || string.Equals(g.Trim('\\'), prefix, StringComparison.OrdinalIgnoreCase) || g.StartsWith(prefix + "\\", StringComparison.OrdinalIgnoreCase)));
            if (excludeGroup)
            {
                result = result.Where(c => !(c.ConnectionType == ConnectionType.Group && string.Equals(c.Group.Trim('\\'), prefix, StringComparison.OrdinalIgnoreCase)));
            }
            if (!string.IsNullOrEmpty(filter))
            {
                result = result.Where(c => c.Name.Contains(filter, StringComparison.OrdinalIgnoreCase));
            }
            return result.ToArray();
        }

        public Connection[] FindSubConnections(Connection connection)
        {
            if (connection is null)
            {
                return Array.Empty<Connection>();
            }
            string id = connection.IDString;
            return Connections.Where(c => string.Equals(c.ParentID, id, StringComparison.OrdinalIgnoreCase)).ToArray();
        }

        /// <summary>
        /// Adds to <paramref name="groupArray"/> the folder entries of each level of <paramref name="group"/> not yet attached,
        /// a virtual folder where a level has no entry.
        /// </summary>
        public void SplitGroup(string group, Hashtable attachedItems, Hashtable hasAttached, List<Connection> groupArray)
        {
            foreach (string path in Connection.SplitGroup(group))
            {
                if (attachedItems.ContainsKey(path))
                {
                    continue;
                }
                attachedItems.Add(path, path);
                if (hasAttached.ContainsKey(path))
                {
                    continue;
                }
                Connection folder = FindConnectionGroup(path, true) ?? ConnectionManager.CreateVirtualGroupConnection(this, path);
                hasAttached.Add(path, folder.GroupMain);
                groupArray.Add(folder);
            }
        }

        public void ResetUserSecurityContextAndCaches()
        {
            dataSourceSettings = null;
            Descriptor.Reset();
        }
    }

    public class ConnectionEngineContext
    {
        public bool IsUserVaultSupported { get; set; }
    }

    public class ConnectionEngineRole
    {
        public bool CanExecute(Connection connection) => connection != null;
    }

    public class SecurityResult
    {
        public SecurityResult(bool result)
        {
            Result = result;
        }

        public bool Result { get; }
    }

    public class ConnectionEngineSecurity
    {
        private readonly ConnectionEngine engine;

        public ConnectionEngineSecurity(ConnectionEngine engine)
        {
            this.engine = engine;
        }

        /// <summary>
        /// Entries can be added unless the data source is read only or the entry denies it.
        /// </summary>
        public SecurityResult CanAdd(Connection connection)
        {
            bool readOnly = engine.DataSource?.IsReadOnly == true;
            return new SecurityResult(!readOnly && connection?.Security.RoleOverride != SecurityRoleOverride.Deny);
        }
    }

    /// <summary>
    /// The entry types as one engine sees them: the registered descriptors, a descriptor of its own for the types that keep state.
    /// </summary>
    public class ConnectionEngineDescriptor
    {
        private readonly ConnectionEngine engine;
        private readonly Dictionary<string, ConnectionTypeDescriptor> cache = new Dictionary<string, ConnectionTypeDescriptor>();

        public ConnectionEngineDescriptor(ConnectionEngine engine)
        {
            this.engine = engine;
        }

        public ConnectionTypeDescriptor FindConnectionTypeDescriptor(Connection connection)
        {
            return connection is null ? null : FindConnectionTypeDescriptor(connection.ConnectionType, connection.ConnectionSubType);
        }

        public ConnectionTypeDescriptor FindConnectionTypeDescriptor(ConnectionType connectionType, string connectionSubType)
        {
            string key = ConnectionTypeManager.GetTypeID(connectionType, connectionSubType);
            lock (cache)
            {
                if (!cache.TryGetValue(key, out ConnectionTypeDescriptor descriptor))
                {
                    descriptor = ConnectionTypeManager.GetConnectionTypeDescriptorModel(connectionType, connectionSubType);
                    if (descriptor != null)
                    {
                        descriptor = ConnectionTypeManager.ApplyEngine(engine, descriptor);
                    }
                    cache[key] = descriptor;
                }
                return descriptor;
            }
        }

        public ConnectionConnectorDescriptor FindConnectionConnector(ConnectionType connectionType, string connectionSubType)
        {
            return ConnectionTypeManager.GetConnectionConnectorDescriptorModel(connectionType, connectionSubType);
        }

        public ConnectionTypeDescriptor[] GetConnectionDescriptors()
        {
            return ConnectionTypeManager.Descriptors.Select(d => FindConnectionTypeDescriptor(d.ConnectionType, d.ConnectionSubType) ?? d).ToArray();
        }

        internal void Reset()
        {
            lock (cache)
            {
                cache.Clear();
            }
        }
    }
}
