namespace Daldevel.RemoteDesktopManager.Business
{
    public enum RDPLogOffMacroType
    {
        KeyboardMacro3,
        Logout
    }
}
