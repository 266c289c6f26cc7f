namespace Daldevel.RemoteDesktopManager.Business
{
    public enum VNCType
    {
        RealVNC,
        Ultra
    }
}
