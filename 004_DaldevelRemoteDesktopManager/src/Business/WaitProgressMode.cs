namespace Daldevel.RemoteDesktopManager.Business
{
    public enum WaitProgressMode
    {
        ShowAll,
        Window
    }
}
