namespace Daldevel.RemoteDesktopManager.Business
{
    public class RDPConnectionConnectorDescriptor : ConnectionConnectorDescriptor
    {
    }

    public class VNCConnectionConnectorDescriptor : ConnectionConnectorDescriptor
    {
    }

    public class AppleRemoteDesktopConnectionConnectorDescriptor : ConnectionConnectorDescriptor
    {
    }

    public class TeamViewerConnectionConnectorDescriptor : ConnectionConnectorDescriptor
    {
    }

    public class LogMeInConnectionConnectorDescriptor : ConnectionConnectorDescriptor
    {
    }

    public class HpRGSConnectionConnectorDescriptor : ConnectionConnectorDescriptor
    {
    }

    public class DamewareConnectionConnectorDescriptor : ConnectionConnectorDescriptor
    {
    }

    public class RadminConnectionConnectorDescriptor : ConnectionConnectorDescriptor
    {
    }

    public class PCAnywhereConnectionConnectorDescriptor : ConnectionConnectorDescriptor
    {
    }

    public class JumpDesktopConnectionConnectorDescriptor : ConnectionConnectorDescriptor
    {
    }

    public class ScreenConnectConnectionConnectorDescriptor : ConnectionConnectorDescriptor
    {
    }

    public class GoToAssistConnectionConnectorDescriptor : ConnectionConnectorDescriptor
    {
    }

    public class SplashtopDashboardConnectionConnectorDescriptor : ConnectionConnectorDescriptor
    {
    }

    public class CitrixConnectionConnectorDescriptor : ConnectionConnectorDescriptor
    {
    }

    public class CitrixWebConnectionConnectorDescriptor : ConnectionConnectorDescriptor
    {
    }

    public class XWindowConnectionConnectorDescriptor : ConnectionConnectorDescriptor
    {
    }

    public class IntelAMTConnectionConnectorDescriptor : ConnectionConnectorDescriptor
    {
    }

    public class IDracConnectionConnectorDescriptor : ConnectionConnectorDescriptor
    {
    }

    public class ILOConnectionConnectorDescriptor : ConnectionConnectorDescriptor
    {
    }

    public class GatewayConnectionConnectorDescriptor : ConnectionConnectorDescriptor
    {
    }

    public class RDGatewayConsoleConnectionConnectorDescriptor : ConnectionConnectorDescriptor
    {
    }

    public class ProxyTunnelConnectionConnectorDescriptor : ConnectionConnectorDescriptor
    {
    }

    public class DaldevelGatewayTunnelConnectionConnectorDescriptor : ConnectionConnectorDescriptor
    {
    }

    public class NativeSshShellConnectionConnectorDescriptor : ConnectionConnectorDescriptor
    {
    }

    public class PuttyConnectionConnectorDescriptor : ConnectionConnectorDescriptor
    {
    }

    public class ITermConnectionConnectorDescriptor : ConnectionConnectorDescriptor
    {
    }

    public class NativeTelnetConnectionConnectorDescriptor : ConnectionConnectorDescriptor
    {
    }

    public class TN5250ConnectionConnectorDescriptor : ConnectionConnectorDescriptor
    {
    }

    public class NativeSerialConnectionConnectorDescriptor : ConnectionConnectorDescriptor
    {
    }

    public class NativePortForwardConnectionConnectorDescriptor : ConnectionConnectorDescriptor
    {
    }

    public class NativeSshTunnelConnectionConnectorDescriptor : ConnectionConnectorDescriptor
    {
    }

    public class NativeSshKeyDashboardConnectionConnectorDescriptor : ConnectionConnectorDescriptor
    {
    }

    public class TerminalConsoleConnectionConnectorDescriptor : ConnectionConnectorDescriptor
    {
    }

    public class CommandLineConnectionConnectorDescriptor : ConnectionConnectorDescriptor
    {
    }

    public class PowerShellConnectionConnectorDescriptor : ConnectionConnectorDescriptor
    {
    }

    public class FtpConnectionConnectorDescriptor : ConnectionConnectorDescriptor
    {
    }

    public class NativeFtpConnectionConnectorDescriptor : ConnectionConnectorDescriptor
    {
    }

    public class NativeTftpConnectionConnectorDescriptor : ConnectionConnectorDescriptor
    {
    }

    public class NativeScpConnectionConnectorDescriptor : ConnectionConnectorDescriptor
    {
    }

    public class NativeSftpConnectionConnectorDescriptor : ConnectionConnectorDescriptor
    {
    }

    public class WebDavConnectionConnectorDescriptor : ConnectionConnectorDescriptor
    {
    }

    public class SMBConnectionConnectorDescriptor : ConnectionConnectorDescriptor
    {
    }

    public class FileExplorerConnectionConnectorDescriptor : ConnectionConnectorDescriptor
    {
    }

    public class DropBoxExplorerConnectionConnectorDescriptor : ConnectionConnectorDescriptor
    {
    }

    public class GoogleDriveConnectionConnectorDescriptor : ConnectionConnectorDescriptor
    {
    }

    public class OneDriveExplorerConnectionConnectorDescriptor : ConnectionConnectorDescriptor
    {
    }

    public class S3ConnectionConnectorDescriptor : ConnectionConnectorDescriptor
    {
    }

    public class AzureBlobStorageConnectionConnectorDescriptor : ConnectionConnectorDescriptor
    {
    }

    public class AzureTableStorageConnectionConnectorDescriptor : ConnectionConnectorDescriptor
    {
    }

    public class VirtualPCConnectionConnectorDescriptor : ConnectionConnectorDescriptor
    {
    }

    public class WindowsVirtualPCConnectionConnectorDescriptor : ConnectionConnectorDescriptor
    {
    }

    public class VMwareConnectionConnectorDescriptor : ConnectionConnectorDescriptor
    {
    }

    public class VMwareConsoleConnectionConnectorDescriptor : ConnectionConnectorDescriptor
    {
    }

    public class VMwareVmrcConnectionConnectorDescriptor : ConnectionConnectorDescriptor
    {
    }

    public class HyperVConsoleConnectionConnectorDescriptor : ConnectionConnectorDescriptor
    {
    }

    public class XenServerConsoleConnectionConnectorDescriptor : ConnectionConnectorDescriptor
    {
    }

    public class VirtualBoxConnectionConnectorDescriptor : ConnectionConnectorDescriptor
    {
    }

    public class HostConnectionConnectorDescriptor : ConnectionConnectorDescriptor
    {
    }

    public class AzureConnectionConnectorDescriptor : ConnectionConnectorDescriptor
    {
    }

    public class AwsConsoleConnectionConnectorDescriptor : ConnectionConnectorDescriptor
    {
    }

    public class EntraIDConsoleConnectionConnectorDescriptor : ConnectionConnectorDescriptor
    {
    }

    public class GoogleWorkspaceConnectionConnectorDescriptor : ConnectionConnectorDescriptor
    {
    }

    public class ActiveDirectoryConsoleConnectionConnectorDescriptor : ConnectionConnectorDescriptor
    {
    }

    public class MsSQLServerConsoleConnectionConnectorDescriptor : ConnectionConnectorDescriptor
    {
    }

    public class DatabaseConnectionConnectorDescriptor : ConnectionConnectorDescriptor
    {
    }

    public class DataSourceConnectionConnectorDescriptor : ConnectionConnectorDescriptor
    {
    }

    public class DataReportConnectionConnectorDescriptor : ConnectionConnectorDescriptor
    {
    }

    public class InventoryReportConnectionConnectorDescriptor : ConnectionConnectorDescriptor
    {
    }

    public class SNMPReportConnectionConnectorDescriptor : ConnectionConnectorDescriptor
    {
    }

    public class PlayListConnectionConnectorDescriptor : ConnectionConnectorDescriptor
    {
    }

    public class ShortcutConnectionConnectorDescriptor : ConnectionConnectorDescriptor
    {
    }

    public class SmartFolderConnectionConnectorDescriptor : ConnectionConnectorDescriptor
    {
    }

    public class RepositoryConnectionConnectorDescriptor : ConnectionConnectorDescriptor
    {
    }

    public class ScriptDashboardConnectionConnectorDescriptor : ConnectionConnectorDescriptor
    {
    }

    public class SpiceworksConnectionConnectorDescriptor : ConnectionConnectorDescriptor
    {
    }

    public class SplunkConnectionConnectorDescriptor : ConnectionConnectorDescriptor
    {
    }

    public class BeyondTrustAdminSessionConnectionConnectorDescriptor : ConnectionConnectorDescriptor
    {
    }

    public class BeyondTrustPasswordSafeConnectionConnectorDescriptor : ConnectionConnectorDescriptor
    {
    }

    public class BeyondTrustPasswordSafeConsoleConnectionConnectorDescriptor : ConnectionConnectorDescriptor
    {
    }

    public class CyberArkDashboardConnectionConnectorDescriptor : ConnectionConnectorDescriptor
    {
    }

    public class CyberArkPSMConnectionConnectorDescriptor : ConnectionConnectorDescriptor
    {
    }

    public class CyberArkPSMProxyConnectionConnectorDescriptor : ConnectionConnectorDescriptor
    {
    }

    public class CyberArkJumpConnectionConnectorDescriptor : ConnectionConnectorDescriptor
    {
    }

    public class DVLSPamDashboardConnectionConnectorDescriptor : ConnectionConnectorDescriptor
    {
    }

    public class PamConnectionConnectorDescriptor : ConnectionConnectorDescriptor
    {
    }

    public class WebBrowserConnectionConnectorDescriptor : ConnectionConnectorDescriptor
    {
    }

    public class AddOnConnectionConnectorDescriptor : ConnectionConnectorDescriptor
    {
    }

    public class DeprecatedConnectionConnectorDescriptor : ConnectionConnectorDescriptor
    {
    }

    public class GroupConnectorDescriptor : ConnectionConnectorDescriptor
    {
    }

    public class RootConnectorDescriptor : ConnectionConnectorDescriptor
    {
    }

    public class CredentialConnectorDescriptor : ConnectionConnectorDescriptor
    {
    }

    public class ConnectionDocumentConnectorDescriptor : ConnectionConnectorDescriptor
    {
    }

    public class ContactConnectorDescriptor : ConnectionConnectorDescriptor
    {
    }

    public class DataEntryConnectorDescriptor : ConnectionConnectorDescriptor
    {
    }

    public class SessionToolConnectorDescriptor : ConnectionConnectorDescriptor
    {
    }

    public class ConnectionSyncConnectorDescriptor : ConnectionConnectorDescriptor
    {
    }
}
