namespace Daldevel.RemoteDesktopManager.Business
{
    public enum LogConnectionType
    {
        AllConnection,
        Complete
    }
}
