namespace Daldevel.RemoteDesktopManager.Business
{
    public enum ApplicationShortcutMode
    {
        CustomShortcut,
        DefaultAction
    }
}
