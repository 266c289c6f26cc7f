namespace Daldevel.RemoteDesktopManager.Business
{
    public enum KeeperCacheMode
    {
        Default
    }
}
