namespace Daldevel.RemoteDesktopManager.Business
{
    public enum RibbonTabType
    {
        Home
    }
}
