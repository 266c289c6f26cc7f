namespace Daldevel.RemoteDesktopManager.Business
{
    public enum NavigationFilterMode
    {
        And
    }
}
