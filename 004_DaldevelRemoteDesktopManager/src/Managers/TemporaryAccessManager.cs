using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// Rights granted for a while on request; the data sources here grant none.
    /// </summary>
    public static class TemporaryAccessManager
    {
        public static TemporaryAccessResult ValidateTemporaryAccess(ConnectionEngine engine, Connection connection, SecurityRoleRight right, bool prompt, bool silent, bool checkOnly)
        {
            return TemporaryAccessResult.NotRequested;
        }
    }
}
