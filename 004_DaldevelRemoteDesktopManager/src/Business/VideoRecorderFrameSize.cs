namespace Daldevel.RemoteDesktopManager.Business
{
    public enum VideoRecorderFrameSize
    {
        Default,
        MonitorSize
    }
}
