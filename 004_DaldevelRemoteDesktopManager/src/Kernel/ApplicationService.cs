using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Kernel
{
    public static class ApplicationService
    {
        public static string ApplicationName => ApplicationManager.ApplicationName;

        public static ApplicationDescriptor Descriptor => ApplicationManager.Descriptor;
    }
}
