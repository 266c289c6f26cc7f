using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers.Migrate;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// A change that brings entries written by an older version to the current form.
    /// </summary>
    public abstract class MigrateConnectionAction
    {
        public abstract string Name { get; }

        /// <summary>
        /// Changes the entry when it needs it; true when it did.
        /// </summary>
        public abstract bool Migrate(ConnectionEngine engine, Connection connection);
    }

    public static class MigrationConnectionManager
    {
        public static MigrateConnectionAction[] Actions { get; } = { new MigrateSubConnectionsAction() };

        public static void MigrateConnection(ConnectionEngine engine, Connection connection)
        {
            MigrateConnection(engine, connection, out _);
        }

        private static void MigrateConnection(ConnectionEngine engine, Connection connection, out bool changed)
        {
            changed = false;
            foreach (MigrateConnectionAction action in Actions)
            {
                if (action.Migrate(engine, connection))
                {
                    LogManager.LogInfo($"{connection.Name}: {action.Name}");
                    changed = true;
                }
            }
            if (changed)
            {
                ConnectionManager.SaveConnection(engine, connection);
            }
        }

        /// <summary>
        /// Migrates every entry of the engine's data source; true when one changed.
        /// </summary>
        public static bool MigrateDataSource(ConnectionEngine engine)
        {
            EngineCurrencyManager.AssertNotNull(ref engine, true);
            bool result = false;
            foreach (Connection connection in engine.Connections)
            {
                MigrateConnection(engine, connection, out bool changed);
                result |= changed;
            }
            return result;
        }
    }
}
