using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class SessionToolManager
    {
        public static ToolVisibilityType GetDefaultVisibility(string id)
        {
            return ToolVisibilityType.Visible;
        }
    }
}
