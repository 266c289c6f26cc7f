/*
 * Exposes the static MigrationConnectionManager through IMigrationConnectionService. It forwards
 * the action list and both migrations (one connection or a whole data source) unchanged, and holds
 * no state of its own.
 */
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Services
{
    public class MigrationConnectionService : IMigrationConnectionService
    {
        public MigrateConnectionAction[] Actions => MigrationConnectionManager.Actions;

        public string ServiceName => "MigrationConnectionService";

        public void MigrateConnection(ConnectionEngine engine, Connection connection)
        {
            MigrationConnectionManager.MigrateConnection(engine, connection);
        }

        public bool MigrateDataSource(ConnectionEngine engine)
        {
            // The result is whatever the manager returns for the whole data source.
            return MigrationConnectionManager.MigrateDataSource(engine);
        }
    }
}
