namespace Daldevel.RemoteDesktopManager.Business
{
    public enum BrowserExtensionVaultMatchingMode
    {
        Off
    }
}
