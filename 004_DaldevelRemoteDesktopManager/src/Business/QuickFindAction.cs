namespace Daldevel.RemoteDesktopManager.Business
{
    public enum QuickFindAction
    {
        DefaultShortcutEnabled
    }
}
