namespace Daldevel.RemoteDesktopManager.Business
{
    public enum FilterLocation
    {
        ContextMenuTreeView
    }
}
