namespace Daldevel.RemoteDesktopManager.Business
{
    public enum DataSourceLocation
    {
        Bottom,
        Left,
        Sql,
        User
    }
}
