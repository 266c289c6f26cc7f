using System;
using System.Reflection;

namespace Daldevel.RemoteDesktopManager
{
    public static class Application
    {
        public static event Action Tick;

        public static string ProductVersion =>
            typeof(Application).Assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion
            ?? typeof(Application).Assembly.GetName().Version.ToString();

        public static void RaiseTick()
        {
            Tick?.Invoke();
        }
    }
}
