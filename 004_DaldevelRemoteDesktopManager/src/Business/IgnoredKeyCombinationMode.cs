namespace Daldevel.RemoteDesktopManager.Business
{
    public enum IgnoredKeyCombinationMode
    {
        KeyAndModifier,
        Shortcut
    }
}
