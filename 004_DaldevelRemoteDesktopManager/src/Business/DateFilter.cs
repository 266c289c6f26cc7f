namespace Daldevel.RemoteDesktopManager.Business
{
    public enum DateFilter
    {
        All,
        AllDates,
        LastWeek,
        Today,
        LastSixMonths
    }
}
