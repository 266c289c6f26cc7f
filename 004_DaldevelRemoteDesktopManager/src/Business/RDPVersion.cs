namespace Daldevel.RemoteDesktopManager.Business
{
    public enum RDPVersion
    {
        Auto,
        v10_1
    }
}
