using System;

namespace Daldevel.RemoteDesktopManager.Business
{
    [Serializable]
    public class CustomInstallationPath
    {
        public string Path { get; set; }
    }
}
