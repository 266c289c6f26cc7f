namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class CyberArkManager
    {
        public static readonly string[] SystemSafes = { "System", "VaultInternal", "Notification Engine", "PVWAConfig", "PVWAReports", "PVWATicketingSystem", "PVWAPrivateUserPrefs", "PVWAPublicData", "PSM", "PasswordManager", "PasswordManager_Pending", "PasswordManagerShared", "AccountsFeed", "PSMUnmanagedSessionAccounts", "PSMNotifications", "PSMSessions", "PSMLiveSessions" };
    }
}
