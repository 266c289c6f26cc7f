namespace Daldevel.RemoteDesktopManager.Business
{
    public enum RDPClientSpec
    {
        Auto,
        MSTSC
    }
}
