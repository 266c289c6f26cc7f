namespace Daldevel.RemoteDesktopManager.Business
{
    public enum PingConnectionMode
    {
        Auto,
        Continuous
    }
}
