namespace Daldevel.RemoteDesktopManager.Business
{
    public enum DisplayMonitor
    {
        Default,
        AskEveryTime,
        Current
    }
}
