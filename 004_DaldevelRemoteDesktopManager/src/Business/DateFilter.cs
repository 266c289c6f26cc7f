namespace Daldevel.RemoteDesktopManager.Business
{
    public enum DateFilter
    {
        All,
        LastWeek,
        Today,
        LastSixMonths,
        AllDates = All
    }
}
