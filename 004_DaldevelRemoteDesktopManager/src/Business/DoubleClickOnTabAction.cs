namespace Daldevel.RemoteDesktopManager.Business
{
    public enum DoubleClickOnTabAction
    {
        None
    }
}
