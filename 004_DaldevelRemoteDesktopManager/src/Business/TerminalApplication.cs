namespace Daldevel.RemoteDesktopManager.Business
{
    public enum TerminalApplication
    {
        Default,
        BuiltIn
    }
}
