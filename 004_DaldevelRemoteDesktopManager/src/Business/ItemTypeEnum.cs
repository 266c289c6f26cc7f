namespace Daldevel.RemoteDesktopManager.Business
{
    public enum ItemTypeEnum
    {
        Group,
        Session
    }
}
