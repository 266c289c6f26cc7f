namespace Daldevel.RemoteDesktopManager.Business
{
    public enum TeamViewerManagerDatabaseType
    {
        None
    }
}
