namespace Daldevel.RemoteDesktopManager.Business
{
    public enum OpenConnectionMode
    {
        Default,
        Normal,
        Embedded,
        ExternalTab,
        ExternalWindow,
        InTabs
    }
}
