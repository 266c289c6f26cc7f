namespace Daldevel.RemoteDesktopManager.Business
{
    public enum SessionRecordingVisualIndicatorMode
    {
        None
    }
}
