namespace Daldevel.RemoteDesktopManager.Business
{
    public enum DefaultEntryAction
    {
        Ask,
        Edit,
        Inside,
        Open,
        OutsideAsTab,
        OutsideAsWindow
    }
}
