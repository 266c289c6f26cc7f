namespace Daldevel.RemoteDesktopManager.Business
{
    public enum VMWareConsoleType
    {
        vmrc
    }
}
