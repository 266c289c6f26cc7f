namespace Daldevel.RemoteDesktopManager.Business
{
    public enum RenderingEngine
    {
        Native,
        NativeControl
    }
}
