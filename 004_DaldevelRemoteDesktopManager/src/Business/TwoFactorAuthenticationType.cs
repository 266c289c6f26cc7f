namespace Daldevel.RemoteDesktopManager.Business
{
    public enum TwoFactorAuthenticationType
    {
        None = 0,
        GoogleAuthenticator = 1,
        Yubikey = 2,
        Duo = 3
    }

    public enum PasswordManagerAccessTwoFactorMode
    {
        None = 0,
        GoogleAuth = 1,
        GoogleAuthenticator = GoogleAuth,
        MicrosoftAuthenticator = 2,
        Yubikey = 3,
        Duo = 4,
        Email = 5
    }

    public enum AutoDisconnectState
    {
        None,
        Idle,
        Locked
    }
}
