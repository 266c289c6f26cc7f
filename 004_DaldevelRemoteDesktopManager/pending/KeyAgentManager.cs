// Placeholder for src/Managers/KeyAgentManager.cs, which waits for 008's DAgent (step [SSH keys]): the key agent is
// never running here, so a data source change has no agent to restart. Deleted when KeyAgentManager.cs comes in.
namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class KeyAgentManager
    {
        public static bool IsRunning => false;

        public static void StopAgent()
        {
        }

        public static bool StartAgent(ConnectionEngine engine)
        {
            LogManager.LogInfo("The key agent is not available yet.");
            return false;
        }
    }
}
