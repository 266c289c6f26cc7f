namespace Daldevel.RemoteDesktopManager.Business
{
    public enum CommonUITheme
    {
        Default,
        Dark,
        Light,
        System
    }
}
