namespace Daldevel.RemoteDesktopManager.Business
{
    public class RDPConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        public RDPConnectionTypeDescriptor()
            : base(ConnectionType.RDP, "RDP (Microsoft Remote Desktop)", 3389, "rdp")
        {
            SupportEmbedded = true;
            SupportExternal = true;
            SupportConsole = true;
            SupportLogoff = true;
            SupportFullscreen = true;
            SupportReconnectEmbedded = true;
            SupportSessionRecording = true;
            SupportConnectionOverrides = true;
            SupportKeepTabOpenedOnDisconnect = true;
            SupportNetworkScan = true;
            SupportAfterDisconnectEvent = true;
            SupportPreConnect = true;
            SupportParentHypervisorHost = true;
            SupportNoCredentialLogon = true;
        }
    }

    public class VNCConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        public VNCConnectionTypeDescriptor()
            : base(ConnectionType.VNC, "VNC", 5900, "vnc")
        {
            SupportEmbedded = true;
            SupportExternal = true;
            SupportFullscreen = true;
            SupportReconnectEmbedded = true;
            SupportSessionRecording = true;
            SupportConnectionOverrides = true;
            SupportNetworkScan = true;
            SupportAfterDisconnectEvent = true;
            SupportParentHypervisorHost = true;
        }
    }

    public class AppleRemoteDesktopConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        public AppleRemoteDesktopConnectionTypeDescriptor()
            : base(ConnectionType.AppleRemoteDesktop, "Apple Remote Desktop", 5900, "vnc")
        {
            SupportExternal = true;
            SupportNetworkScan = true;
            SupportAfterDisconnectEvent = true;
        }
    }

    public class TeamViewerConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        public TeamViewerConnectionTypeDescriptor()
            : base(ConnectionType.TeamViewer, "TeamViewer")
        {
            SupportExternal = true;
            SupportCredentials = true;
        }
    }

    public class LogMeInConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        public LogMeInConnectionTypeDescriptor()
            : base(ConnectionType.LogMeIn, "LogMeIn")
        {
            SupportExternal = true;
        }
    }

    public class HpRGSConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        public HpRGSConnectionTypeDescriptor()
            : base(ConnectionType.HpRGS, "HP Remote Graphics Software", 42966)
        {
            SupportExternal = true;
        }
    }

    public class DamewareConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        public DamewareConnectionTypeDescriptor()
            : base(ConnectionType.Dameware, "Dameware Mini Remote Control", 6129)
        {
            SupportExternal = true;
            SupportNetworkScan = true;
        }
    }

    public class RadminConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        public RadminConnectionTypeDescriptor()
            : base(ConnectionType.Radmin, "Radmin", 4899)
        {
            SupportExternal = true;
            SupportNetworkScan = true;
        }
    }

    public class PCAnywhereConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        public PCAnywhereConnectionTypeDescriptor()
            : base(ConnectionType.PCAnywhere, "pcAnywhere", 5631)
        {
            SupportExternal = true;
            IsDeprecated = true;
        }
    }

    public class JumpDesktopConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        public JumpDesktopConnectionTypeDescriptor()
            : base(ConnectionType.JumpDesktop, "Jump Desktop")
        {
            SupportExternal = true;
        }
    }

    public class ScreenConnectConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        public ScreenConnectConnectionTypeDescriptor()
            : base(ConnectionType.ScreenConnect, "ScreenConnect", 443, "https")
        {
            SupportEmbedded = true;
            SupportExternal = true;
        }
    }

    public class GoToAssistConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        public GoToAssistConnectionTypeDescriptor()
            : base(ConnectionType.GoToAssist, "GoTo Assist")
        {
            SupportExternal = true;
            SupportCredentials = true;
        }
    }

    public class SplashtopDashboardConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        public SplashtopDashboardConnectionTypeDescriptor()
            : base(ConnectionType.SplashtopDashboard, "Splashtop")
        {
            SupportEmbedded = true;
        }
    }

    public class CitrixConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        public CitrixConnectionTypeDescriptor()
            : base(ConnectionType.ICA, "Citrix ICA/HDX", 1494)
        {
            SupportExternal = true;
            SupportAfterDisconnectEvent = true;
        }
    }

    public class CitrixWebConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        public CitrixWebConnectionTypeDescriptor()
            : base(ConnectionType.CitrixWeb, "Citrix Web", 443, "https")
        {
            SupportEmbedded = true;
            SupportExternal = true;
        }
    }

    public class XWindowConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        public XWindowConnectionTypeDescriptor()
            : base(ConnectionType.XWindow, "X Window", 6000)
        {
            SupportExternal = true;
        }
    }

    public class IntelAMTConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        public IntelAMTConnectionTypeDescriptor()
            : base(ConnectionType.IntelAMT, "Intel AMT", 16992, "http")
        {
            SupportEmbedded = true;
            SupportExternal = true;
        }
    }

    public class IDracConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        public IDracConnectionTypeDescriptor()
            : base(ConnectionType.IDrac, "Dell iDRAC", 443, "https")
        {
            SupportEmbedded = true;
            SupportExternal = true;
        }
    }

    public class ILOConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        public ILOConnectionTypeDescriptor()
            : base(ConnectionType.ILO, "HP iLO", 443, "https")
        {
            SupportEmbedded = true;
            SupportExternal = true;
        }
    }

    public class GatewayConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        public GatewayConnectionTypeDescriptor()
            : base(ConnectionType.Gateway, "RD Gateway", 443)
        {
        }
    }

    public class RDGatewayConsoleConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        public RDGatewayConsoleConnectionTypeDescriptor()
            : base(ConnectionType.RDGatewayConsole, "RD Gateway Console")
        {
            SupportEmbedded = true;
        }
    }

    public class ProxyTunnelConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        public ProxyTunnelConnectionTypeDescriptor()
            : base(ConnectionType.ProxyTunnel, "Secure Gateway Tunnel")
        {
            SupportEmbedded = true;
        }
    }

    public class DaldevelGatewayTunnelConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        public DaldevelGatewayTunnelConnectionTypeDescriptor()
            : base(ConnectionType.GatewayTunnel, "Gateway Tunnel")
        {
            SupportEmbedded = true;
        }
    }
}
