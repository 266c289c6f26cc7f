namespace Daldevel.RemoteDesktopManager.Business
{
    public enum WindowUIStyle
    {
        None
    }
}
