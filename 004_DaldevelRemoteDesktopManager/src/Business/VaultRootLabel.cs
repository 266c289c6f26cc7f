namespace Daldevel.RemoteDesktopManager.Business
{
    public enum VaultRootLabel
    {
        Root
    }
}
