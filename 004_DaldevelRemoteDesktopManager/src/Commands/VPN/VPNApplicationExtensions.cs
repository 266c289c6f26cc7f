using System;
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Commands.VPN
{
    public static class VPNApplicationExtensions
    {
        public static VPNApplication ToVPNApplication(this string value)
        {
            return Enum.TryParse(value, true, out VPNApplication application) ? application : default;
        }
    }
}
