namespace Daldevel.RemoteDesktopManager.Business
{
    public enum EmptyUserVaultSearchPromptForCredentials
    {
        Yes
    }
}
