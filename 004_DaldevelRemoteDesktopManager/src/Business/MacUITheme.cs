namespace Daldevel.RemoteDesktopManager.Business
{
    public enum MacUITheme
    {
        System,
        Dark,
        Light,
        UseSystemPreference = System
    }
}
