namespace Daldevel.RemoteDesktopManager.Business
{
    public class NativeSshShellConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        public NativeSshShellConnectionTypeDescriptor()
            : base(ConnectionType.SSH, "SSH Shell", 22, "ssh")
        {
            SupportEmbedded = true;
            SupportExternal = true;
            SupportFullscreen = true;
            SupportReconnectEmbedded = true;
            SupportSessionRecording = true;
            SupportConnectionOverrides = true;
            SupportKeepTabOpenedOnDisconnect = true;
            SupportNetworkScan = true;
            SupportAfterDisconnectEvent = true;
            SupportPreConnect = true;
            SupportParentHypervisorHost = true;
            UsePrivateKey = true;
        }
    }

    public class PuttyConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        public PuttyConnectionTypeDescriptor()
            : base(ConnectionType.SSH, "PuTTY", 22, "ssh")
        {
            ConnectionSubType = "Putty";
            SupportExternal = true;
            SupportNetworkScan = true;
            UsePrivateKey = true;
        }
    }

    public class ITermConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        public ITermConnectionTypeDescriptor()
            : base(ConnectionType.ITerm, "iTerm", 22, "ssh")
        {
            SupportExternal = true;
            UsePrivateKey = true;
        }
    }

    public class NativeTelnetConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        public NativeTelnetConnectionTypeDescriptor()
            : base(ConnectionType.Telnet, "Telnet", 23, "telnet")
        {
            SupportEmbedded = true;
            SupportExternal = true;
            SupportFullscreen = true;
            SupportReconnectEmbedded = true;
            SupportSessionRecording = true;
            SupportKeepTabOpenedOnDisconnect = true;
            SupportNetworkScan = true;
            SupportAfterDisconnectEvent = true;
        }
    }

    public class TN5250ConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        public TN5250ConnectionTypeDescriptor()
            : base(ConnectionType.TN5250, "TN5250", 23, "telnet")
        {
            SupportEmbedded = true;
            SupportExternal = true;
            SupportFullscreen = true;
            SupportReconnectEmbedded = true;
            SupportKeepTabOpenedOnDisconnect = true;
        }
    }

    public class NativeSerialConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        public NativeSerialConnectionTypeDescriptor()
            : base(ConnectionType.Serial, "Serial Port")
        {
            SupportEmbedded = true;
            SupportFullscreen = true;
            SupportKeepTabOpenedOnDisconnect = true;
        }
    }

    public class NativePortForwardConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        public NativePortForwardConnectionTypeDescriptor()
            : base(ConnectionType.PortForward, "SSH Port Forward", 22, "ssh")
        {
            SupportEmbedded = true;
            SupportExternal = true;
            UsePrivateKey = true;
        }
    }

    public class NativeSshTunnelConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        public NativeSshTunnelConnectionTypeDescriptor()
            : base(ConnectionType.SshTunnel, "SSH Tunnel", 22, "ssh")
        {
            SupportEmbedded = true;
            SupportExternal = true;
            UsePrivateKey = true;
        }
    }

    public class NativeSshKeyDashboardConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        public NativeSshKeyDashboardConnectionTypeDescriptor()
            : base(ConnectionType.SshKeyDashboard, "SSH Key Dashboard")
        {
            SupportEmbedded = true;
        }
    }

    public class TerminalConsoleConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        public TerminalConsoleConnectionTypeDescriptor()
            : base(ConnectionType.TerminalConsole, "Terminal")
        {
            SupportEmbedded = true;
            SupportExternal = true;
        }
    }

    public class CommandLineConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        public CommandLineConnectionTypeDescriptor()
            : base(ConnectionType.CommandLine, "Command Line")
        {
            SupportExternal = true;
            SupportAfterDisconnectEvent = true;
        }
    }

    public class PowerShellConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        public PowerShellConnectionTypeDescriptor()
            : base(ConnectionType.PowerShell, "PowerShell", 5985, "http")
        {
            SupportEmbedded = true;
            SupportExternal = true;
            SupportFullscreen = true;
            SupportKeepTabOpenedOnDisconnect = true;
        }
    }
}
