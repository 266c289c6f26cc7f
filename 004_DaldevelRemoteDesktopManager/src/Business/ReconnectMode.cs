namespace Daldevel.RemoteDesktopManager.Business
{
    public enum ReconnectMode
    {
        KeepActiveUntilRebootOrLogOff
    }
}
