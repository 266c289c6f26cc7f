namespace Daldevel.RemoteDesktopManager.Business
{
    public class VirtualPCConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        public VirtualPCConnectionTypeDescriptor()
            : base(ConnectionType.VirtualPC, "Virtual PC")
        {
            SupportExternal = true;
        }
    }

    public class WindowsVirtualPCConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        public WindowsVirtualPCConnectionTypeDescriptor()
            : base(ConnectionType.WindowsVirtualPC, "Windows Virtual PC")
        {
            SupportExternal = true;
        }
    }

    public class VMwareConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        public VMwareConnectionTypeDescriptor()
            : base(ConnectionType.VMware, "VMware", 443, "https")
        {
            SupportExternal = true;
            SupportParentHypervisorHost = true;
        }
    }

    public class VMwareConsoleConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        public VMwareConsoleConnectionTypeDescriptor()
            : base(ConnectionType.VMwareConsole, "VMware Console", 902)
        {
            SupportEmbedded = true;
            SupportExternal = true;
            SupportParentHypervisorHost = true;
        }
    }

    public class VMwareVmrcConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        public VMwareVmrcConnectionTypeDescriptor()
            : base(ConnectionType.VMwareVmrc, "VMware Remote Console", 902)
        {
            SupportExternal = true;
            SupportParentHypervisorHost = true;
        }
    }

    public class HyperVConsoleConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        public HyperVConsoleConnectionTypeDescriptor()
            : base(ConnectionType.HyperVConsole, "Hyper-V Console", 2179)
        {
            SupportEmbedded = true;
            SupportExternal = true;
            SupportParentHypervisorHost = true;
        }
    }

    public class XenServerConsoleConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        public XenServerConsoleConnectionTypeDescriptor()
            : base(ConnectionType.XenServerConsole, "XenServer Console", 443, "https")
        {
            SupportEmbedded = true;
            SupportExternal = true;
            SupportParentHypervisorHost = true;
        }
    }

    public class VirtualBoxConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        public VirtualBoxConnectionTypeDescriptor()
            : base(ConnectionType.VirtualBox, "VirtualBox")
        {
            SupportExternal = true;
        }
    }

    public class HostConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        public HostConnectionTypeDescriptor()
            : base(ConnectionType.Host, "Host")
        {
            SupportNetworkScan = true;
            SupportCredentials = true;
        }
    }
}
