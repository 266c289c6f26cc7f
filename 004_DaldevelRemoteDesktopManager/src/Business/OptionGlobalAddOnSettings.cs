using System;

namespace Daldevel.RemoteDesktopManager.Business
{
    [Serializable]
    public class OptionGlobalAddOnSettings
    {
        public OptionGlobalAddOnSettings()
        {
        }

        public OptionGlobalAddOnSettings(Guid addOnId, string data)
        {
            AddOnId = addOnId;
            Data = data;
        }

        public Guid AddOnId { get; set; }

        public string Data { get; set; }
    }
}
