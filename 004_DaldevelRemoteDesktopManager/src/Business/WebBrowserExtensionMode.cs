namespace Daldevel.RemoteDesktopManager.Business
{
    public enum WebBrowserExtensionMode
    {
        Default,
        Disabled,
        DontAskAgain,
        Legacy,
        PadlockIconMenu
    }
}
