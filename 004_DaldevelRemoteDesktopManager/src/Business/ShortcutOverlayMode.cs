namespace Daldevel.RemoteDesktopManager.Business
{
    public enum ShortcutOverlayMode
    {
        None
    }
}
