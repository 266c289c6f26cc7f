using System;
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// The privileged-access vault of a server data source; the data sources here have none.
    /// </summary>
    public static class PamVaultManager
    {
        public static Connection[] Connections => Array.Empty<Connection>();

        public static bool IsSupported(ConnectionEngine engine) => false;
    }
}
