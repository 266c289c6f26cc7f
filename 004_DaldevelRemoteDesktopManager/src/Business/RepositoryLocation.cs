namespace Daldevel.RemoteDesktopManager.Business
{
    public enum RepositoryLocation
    {
        None,
        Appdata
    }
}
