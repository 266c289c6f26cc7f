namespace Daldevel.RemoteDesktopManager.Business
{
    public enum TerminalCursorBlink
    {
        BlinkingOn
    }
}
