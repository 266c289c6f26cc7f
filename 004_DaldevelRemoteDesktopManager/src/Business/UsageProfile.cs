namespace Daldevel.RemoteDesktopManager.Business
{
    public enum UsageProfile
    {
        None
    }
}
