namespace Daldevel.RemoteDesktopManager.Managers
{
    public enum Resource
    {
        UI,
        Static,
        Business
    }
}
