using System;

namespace Daldevel.RemoteDesktopManager.Business
{
    [Flags]
    public enum ProfilerLevel
    {
        None = 0,
        Trace = 1,
        Verbose = 2
    }
}
