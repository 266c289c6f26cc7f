namespace Daldevel.RemoteDesktopManager.Business
{
    public enum VideoRecorderCaptureMethod
    {
        None
    }
}
