namespace Daldevel.RemoteDesktopManager.Business
{
    public enum ConnectionDisplayMode
    {
        EmbeddedTabbed,
        External,
        FullScreen,
        ModalWindow
    }
}
