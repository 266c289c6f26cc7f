namespace Daldevel.RemoteDesktopManager.Business
{
    public enum AuthentificationLevel
    {
        ConnectIfServerAuthenticationFail
    }
}
