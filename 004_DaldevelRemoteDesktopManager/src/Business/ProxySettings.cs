using System;
using System.ComponentModel;

namespace Daldevel.RemoteDesktopManager.Business
{
    [Serializable]
    public class ProxySettings
    {
        [DefaultValue(ProxySettingType.Default)]
        public ProxySettingType ProxySettingType { get; set; }
    }
}
