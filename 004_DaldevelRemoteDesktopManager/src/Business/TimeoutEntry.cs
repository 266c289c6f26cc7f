using System;

namespace Daldevel.RemoteDesktopManager.Business
{
    [Serializable]
    public class TimeoutEntry
    {
        public string MethodName { get; set; }

        public int Timeout { get; set; }
    }
}
