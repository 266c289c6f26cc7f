namespace Daldevel.RemoteDesktopManager.Business
{
    public enum MacUITheme
    {
        Dark,
        Light,
        System,
        UseSystemPreference
    }
}
