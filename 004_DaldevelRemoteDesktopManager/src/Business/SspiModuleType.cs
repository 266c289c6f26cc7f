namespace Daldevel.RemoteDesktopManager.Business
{
    public enum SspiModuleType
    {
        RemoteDesktopServices
    }
}
