namespace Daldevel.RemoteDesktopManager.Business
{
    public enum DefaultBoolean
    {
        Default,
        UseDefault,
        False,
        Null,
        True,
        Unset,
        Visible,
        Yes
    }
}
