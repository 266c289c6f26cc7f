namespace Daldevel.RemoteDesktopManager.Business
{
    public enum VideoRecorderSource
    {
        AllMonitors,
        Terminal
    }
}
