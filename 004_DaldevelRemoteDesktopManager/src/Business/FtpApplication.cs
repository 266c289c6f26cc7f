namespace Daldevel.RemoteDesktopManager.Business
{
    public enum FtpApplication
    {
        Internal
    }
}
