namespace Daldevel.RemoteDesktopManager.Business
{
    public enum TriStateBoolean
    {
        Default,
        True,
        WhenEnabled
    }
}
