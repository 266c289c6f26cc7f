namespace Daldevel.RemoteDesktopManager.Business
{
    public enum BatchActionResultStatus
    {
        Success,
        Error
    }
}
