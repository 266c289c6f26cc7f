namespace Daldevel.RemoteDesktopManager.Business
{
    public enum ApplicationIntegrationMode
    {
        Application,
        HideRDPWindow
    }
}
