using System;

namespace Daldevel.RemoteDesktopManager.Business
{
    [Serializable]
    public class OptionUILayout
    {
        public bool IsDefault()
        {
            return true;
        }
    }
}
