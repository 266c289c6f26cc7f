using System;
using System.Reflection;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class ApplicationManager
    {
        public static string ApplicationName => "Remote Desktop Manager";

        public static Version Version => Assembly.GetEntryAssembly()?.GetName().Version ?? typeof(ApplicationManager).Assembly.GetName().Version;
    }
}
