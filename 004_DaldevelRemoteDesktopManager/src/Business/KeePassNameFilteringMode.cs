namespace Daldevel.RemoteDesktopManager.Business
{
    public enum KeePassNameFilteringMode
    {
        Exact,
        SubMatches
    }
}
