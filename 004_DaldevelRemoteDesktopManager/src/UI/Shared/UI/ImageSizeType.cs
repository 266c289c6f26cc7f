namespace Daldevel.RemoteDesktopManager.UI.Shared.UI
{
    public enum ImageSizeType
    {
        Small,
        Large
    }
}
