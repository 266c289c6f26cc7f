namespace Daldevel.RemoteDesktopManager.Business
{
    public enum StartupOnlineState
    {
        None
    }
}
