namespace Daldevel.RemoteDesktopManager.Business
{
    public enum VPNReconnectMode
    {
        Auto
    }
}
