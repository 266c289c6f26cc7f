namespace Daldevel.RemoteDesktopManager.Business
{
    public enum TerminalCursorType
    {
        Block
    }
}
