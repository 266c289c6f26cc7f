namespace Daldevel.RemoteDesktopManager.Business
{
    public enum TerminalSelectionType
    {
        Linear
    }
}
