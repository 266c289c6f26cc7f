namespace Daldevel.RemoteDesktopManager.Business
{
    public enum ToolVisibilityType
    {
        Visible
    }
}
