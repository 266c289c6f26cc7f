namespace Daldevel.RemoteDesktopManager.Business
{
    public enum CustomRegexMode
    {
        Auto
    }
}
