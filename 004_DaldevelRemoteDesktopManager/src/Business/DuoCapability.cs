namespace Daldevel.RemoteDesktopManager.Business
{
    public enum DuoCapability
    {
        Push
    }
}
