namespace Daldevel.RemoteDesktopManager.Business
{
    public enum ConnectionDetailMode
    {
        ConnectionDescription
    }
}
