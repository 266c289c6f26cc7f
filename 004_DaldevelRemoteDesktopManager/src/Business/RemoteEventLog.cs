namespace Daldevel.RemoteDesktopManager.Business
{
    public enum RemoteEventLog
    {
        Disabled,
        System
    }
}
