namespace Daldevel.RemoteDesktopManager.Business
{
    public enum AutoUpdateType
    {
        Beta,
        Errors,
        Stable
    }
}
