using System;

namespace Daldevel.RemoteDesktopManager.Business
{
    [Serializable]
    public class InventoryOption
    {
        public bool isEmpty()
        {
            return true;
        }
    }
}
