namespace Daldevel.RemoteDesktopManager.Business
{
    public enum SecretServerVersion
    {
        None
    }
}
