namespace Daldevel.RemoteDesktopManager.Business
{
    public enum IntelAMTAuthMethodType
    {
        Auto,
        Digest
    }
}
