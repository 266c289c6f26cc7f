namespace Daldevel.RemoteDesktopManager.Business
{
    public enum RemoteEventType
    {
        AllEvents,
        Information
    }
}
