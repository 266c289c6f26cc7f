using System;
using System.Linq;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// The current data source and the saving, deleting and naming of its entries.
    /// </summary>
    public static class ConnectionManager
    {
        public static BaseConnectionDataSource DataSource => EngineCurrencyManager.CurrentEngine.DataSource;

        public static string DataSourceID => DataSource?.IDString ?? string.Empty;

        public static Guid? DataSourceIDGuid => DataSource?.ID;

        public static DataSourceSettings DataSourceSettings => EngineCurrencyManager.CurrentEngine.DataSourceSettings;

        public static Connection[] Connections => EngineCurrencyManager.CurrentEngine.Connections;

        /// <summary>
        /// Opens a data source and makes it the current one, with the change events around it.
        /// </summary>
        public static void SetDataSource(BaseConnectionDataSource dataSource)
        {
            BaseConnectionDataSource current = DataSource;
            if (!DataSourceManager.DisableDataSourceAndRepositoryChanging)
            {
                DataSourceManager.InvokeDataSourceChanging(current, dataSource);
            }

            var engine = new ConnectionEngine(dataSource);
            if (dataSource != null)
            {
                dataSource.Open();
                engine.Load();
            }
            EngineCurrencyManager.SetCurrentEngine(engine);
            LogManager.LogInfo($"Data source {dataSource?.Name} ({dataSource?.DataSourceType}) selected: {engine.Connections.Length} entries");

            if (dataSource != null && !DataSourceManager.DisableDataSourceChanged)
            {
                DataSourceManager.InvokeDataSourceChanged(dataSource);
            }
        }

        public static void RefreshDataSourceSettings(ConnectionEngine engine)
        {
            EngineCurrencyManager.AssertNotNull(ref engine, true);
            engine.DataSourceSettings = engine.DataSource?.LoadDataSourceSettings() ?? new DataSourceSettings();
        }

        public static void SaveConnection(ConnectionEngine engine, Connection connection, Connection original = null, bool refresh = true, bool log = true)
        {
            EngineCurrencyManager.AssertNotNull(ref engine, true);
            if (engine.DataSource is null)
            {
                throw new InvalidOperationException("No data source is selected.");
            }
            engine.DataSource.SaveConnection(connection);
            engine.Store(connection);
            if (log)
            {
                LogManager.LogDebug($"Entry saved: {connection.Name} in {connection.Group}");
            }
        }

        public static void DeleteConnection(ConnectionEngine engine, Connection connection)
        {
            EngineCurrencyManager.AssertNotNull(ref engine, true);
            engine.DataSource?.DeleteConnection(connection);
            engine.Forget(connection);
        }

        public static Connection CreateGroupConnection(ConnectionEngine engine, string group)
        {
            group = (group ?? string.Empty).Trim('\\');
            return new Connection
            {
                ConnectionType = ConnectionType.Group,
                Name = GroupConnectionManager.SplitGroup(group).Last(),
                Group = group
            };
        }

        /// <summary>
        /// A folder entry for a folder path that has none in the data source; it is not saved.
        /// </summary>
        public static Connection CreateVirtualGroupConnection(ConnectionEngine engine, string group)
        {
            return CreateGroupConnection(engine, group);
        }

        /// <summary>
        /// The name of a copy: the same name when the folder has no entry of that name and type, otherwise "name - Copy", "name - Copy (2)"...
        /// </summary>
        public static string FormatCopyName(ConnectionEngine engine, string name, ConnectionType connectionType, string group)
        {
            EngineCurrencyManager.AssertNotNull(ref engine, true);
            bool Exists(string candidate) => engine.Connections.Any(c => c.ConnectionType == connectionType
                && string.Equals(c.Name, candidate, StringComparison.OrdinalIgnoreCase)
                && string.Equals(c.GroupMain, group ?? string.Empty, StringComparison.OrdinalIgnoreCase));

            if (!Exists(name))
            {
                return name;
            }
            string copyName = name + " - Copy";
            for (int index = 2; Exists(copyName); index++)
            {
                copyName = $"{name} - Copy ({index})";
            }
            return copyName;
        }

        public static bool IsExcludedType(ConnectionEngine engine, BaseConnectionTypeDescriptor descriptor)
        {
            string[] excluded = engine?.DataSourceSettings?.ExcludedTypes;
            return descriptor is null || (excluded != null && excluded.Contains(descriptor.Name, StringComparer.OrdinalIgnoreCase));
        }

        public static string ExtractHostName(ConnectionEngine engine, Connection connection, bool resolveVariables)
        {
            string host = ConnectionTypeManager.GetHost(engine, connection);
            return resolveVariables ? VariableManager.ReplaceVariables(engine, host, connection) : host;
        }

        public static string ExtractUserName(ConnectionEngine engine, Connection connection)
        {
            return ConnectionTypeManager.GetHostUserName(engine, connection);
        }

        public static string ExtractDomain(ConnectionEngine engine, Connection connection)
        {
            return ConnectionTypeManager.GetHostDomain(engine, connection);
        }

        public static string ExtractPassword(ConnectionEngine engine, Connection connection, CredentialResolveMode resolveMode)
        {
            return ConnectionTypeManager.GetHostPassword(engine, connection, resolveMode);
        }
    }
}
