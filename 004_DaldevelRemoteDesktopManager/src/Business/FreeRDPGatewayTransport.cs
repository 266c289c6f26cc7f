namespace Daldevel.RemoteDesktopManager.Business
{
    public enum FreeRDPGatewayTransport
    {
        Auto
    }
}
