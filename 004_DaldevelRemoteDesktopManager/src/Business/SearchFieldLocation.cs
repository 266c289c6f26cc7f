namespace Daldevel.RemoteDesktopManager.Business
{
    public enum SearchFieldLocation
    {
        Manual
    }
}
