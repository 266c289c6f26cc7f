namespace Daldevel.RemoteDesktopManager.Business
{
    public enum ConnectionCategory
    {
        None
    }
}
