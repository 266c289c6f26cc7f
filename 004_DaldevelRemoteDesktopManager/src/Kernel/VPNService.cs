using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.VPNTypeDescriptors;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Kernel
{
    public static class VPNService
    {
        public static VPNTypeDescriptor Find(ConnectionEngine engine, VPNApplication application, string applicationSubType)
        {
            return VPNManager.Find(engine, application, applicationSubType);
        }
    }
}
