namespace Daldevel.RemoteDesktopManager.Business
{
    public enum OfflineEngineType
    {
        Local,
        Private,
        Software,
        TeamDrive
    }
}
