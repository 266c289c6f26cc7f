using System;

namespace Daldevel.RemoteDesktopManager.Business
{
    [Flags]
    public enum DebugLevel
    {
        None = 0,
        Debug = 2
    }
}
