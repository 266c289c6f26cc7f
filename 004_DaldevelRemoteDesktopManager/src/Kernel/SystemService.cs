using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Kernel
{
    public static class SystemService
    {
        public static string AssemblyVersion => ApplicationManager.Version.ToString();
    }
}
