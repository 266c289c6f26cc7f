using System;

namespace Daldevel.RemoteDesktopManager.Business
{
    [Serializable]
    public class OptionSessionTool
    {
        public string ID { get; set; }

        public bool Visible { get; set; }
    }
}
