using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Managers.Migrate
{
    public static class MigrateSubConnectionsAction
    {
        public static Connection MigrateTemplate(object engine, Connection connection)
        {
            return null;
        }
    }
}
