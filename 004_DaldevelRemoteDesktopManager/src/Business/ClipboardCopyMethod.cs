namespace Daldevel.RemoteDesktopManager.Business
{
    public enum ClipboardCopyMethod
    {
        Default,
        InternalTimer,
        Legacy,
        Secure,
        SendKeys
    }
}
