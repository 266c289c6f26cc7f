namespace Daldevel.RemoteDesktopManager.Business
{
    public enum TerminalCopyMode
    {
        PlainText,
        VisibleBuffer
    }
}
