using System;
using System.Reflection;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class ApplicationManager
    {
        public static string ApplicationName => "Remote Desktop Manager";

        /// <summary>
        /// Whether this is the launcher edition (sessions only, no data source management) rather than the application.
        /// </summary>
        public static bool IsLauncher => false;

        public static ApplicationDescriptor Descriptor { get; } = new ApplicationDescriptor();

        public static Version Version => Assembly.GetEntryAssembly()?.GetName().Version ?? typeof(ApplicationManager).Assembly.GetName().Version;
    }
}
