using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Business.LucidAuthentication
{
    /// <summary>
    /// The users signed in to the online account. The account service can't be reached from here, so no user is
    /// signed in after the options are unlocked.
    /// </summary>
    public static class LucidAuthentication
    {
        public static int UserCount { get; private set; }

        public static void InitializeUsers()
        {
            UserCount = 0;
            LogManager.LogDebug("No online account user signed in.");
        }
    }
}
