namespace Daldevel.RemoteDesktopManager.Business
{
    public enum GroupDashboardDisplayMode
    {
        GroupSubConnections,
        Top
    }
}
