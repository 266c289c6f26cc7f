namespace Daldevel.RemoteDesktopManager.Business
{
    public enum ScreenSize
    {
        LastKnownSize,
        Original
    }
}
