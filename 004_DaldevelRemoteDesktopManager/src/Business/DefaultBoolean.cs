namespace Daldevel.RemoteDesktopManager.Business
{
    public enum DefaultBoolean
    {
        Default,
        True,
        False,
        UseDefault = Default,
        Unset = Default,
        Null = Default,
        Yes = True,
        Visible = True
    }
}
