namespace Daldevel.RemoteDesktopManager.Business
{
    public enum PasswordManagerProFilterMode
    {
        Both,
        Contain
    }
}
