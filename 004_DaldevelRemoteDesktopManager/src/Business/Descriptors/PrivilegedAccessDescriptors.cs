namespace Daldevel.RemoteDesktopManager.Business
{
    public class BeyondTrustAdminSessionConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        public BeyondTrustAdminSessionConnectionTypeDescriptor()
            : base(ConnectionType.BeyondTrustAdminSession, "BeyondTrust Admin Session", 443, "https")
        {
            SupportExternal = true;
        }
    }

    public class BeyondTrustPasswordSafeConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        public BeyondTrustPasswordSafeConnectionTypeDescriptor()
            : base(ConnectionType.BeyondTrustPasswordSafe, "BeyondTrust Password Safe", 443, "https")
        {
            SupportExternal = true;
        }
    }

    public class BeyondTrustPasswordSafeConsoleConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        public BeyondTrustPasswordSafeConsoleConnectionTypeDescriptor()
            : base(ConnectionType.BeyondTrustPasswordSafeConsole, "BeyondTrust Password Safe Console", 443, "https")
        {
            SupportEmbedded = true;
        }
    }

    public class CyberArkDashboardConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        public CyberArkDashboardConnectionTypeDescriptor()
            : base(ConnectionType.CyberArkDashboard, "CyberArk Dashboard", 443, "https")
        {
            SupportEmbedded = true;
        }
    }

    public class CyberArkPSMConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        public CyberArkPSMConnectionTypeDescriptor()
            : base(ConnectionType.CyberArkPSM, "CyberArk PSM", 3389, "rdp")
        {
            SupportEmbedded = true;
            SupportExternal = true;
            SupportFullscreen = true;
            SupportReconnectEmbedded = true;
            SupportSessionRecording = true;
        }
    }

    public class CyberArkPSMProxyConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        public CyberArkPSMProxyConnectionTypeDescriptor()
            : base(ConnectionType.CyberArkPSMProxy, "CyberArk PSM Proxy", 22, "ssh")
        {
            SupportEmbedded = true;
            SupportExternal = true;
            SupportFullscreen = true;
            SupportReconnectEmbedded = true;
            SupportSessionRecording = true;
        }
    }

    public class CyberArkJumpConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        public CyberArkJumpConnectionTypeDescriptor()
            : base(ConnectionType.CyberArkJump, "CyberArk Jump", 3389, "rdp")
        {
            SupportEmbedded = true;
            SupportExternal = true;
        }
    }

    public class DVLSPamDashboardConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        public DVLSPamDashboardConnectionTypeDescriptor()
            : base(ConnectionType.DVLSPamDashboard, "PAM Dashboard")
        {
            SupportEmbedded = true;
        }
    }

    public class PamConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        public PamConnectionTypeDescriptor()
            : base(ConnectionType.Pam, "Privileged Access")
        {
            SupportEmbedded = true;
        }
    }
}
