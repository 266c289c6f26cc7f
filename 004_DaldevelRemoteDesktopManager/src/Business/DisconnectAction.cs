namespace Daldevel.RemoteDesktopManager.Business
{
    public enum DisconnectAction
    {
        KeepOpen
    }
}
