namespace Daldevel.RemoteDesktopManager
{
    public enum OnePasswordLoginMethod
    {
        login,
        serviceAccount
    }

    public enum OnePasswordWebEndpoint
    {
        COM,
        US,
        CA,
        EU
    }
}
