namespace Daldevel.RemoteDesktopManager.Business
{
    public enum UIElementVisibility
    {
        Show,
        Visible = Show
    }
}
