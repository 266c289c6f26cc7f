namespace Daldevel.RemoteDesktopManager.Business
{
    public enum WebBrowserApplication
    {
        Internal
    }
}
