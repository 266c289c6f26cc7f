namespace Daldevel.RemoteDesktopManager.Business
{
    public enum MainWindowCloseButtonBehavior
    {
        HideApplication,
        Quit
    }
}
