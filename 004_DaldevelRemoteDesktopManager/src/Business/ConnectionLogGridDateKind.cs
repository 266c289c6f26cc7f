namespace Daldevel.RemoteDesktopManager.Business
{
    public enum ConnectionLogGridDateKind
    {
        StartDate,
        Datetime,
        OpenDate
    }
}
