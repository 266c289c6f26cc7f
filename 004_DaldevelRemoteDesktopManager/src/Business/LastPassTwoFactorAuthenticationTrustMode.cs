namespace Daldevel.RemoteDesktopManager.Business
{
    public enum LastPassTwoFactorAuthenticationTrustMode
    {
        Ask
    }
}
