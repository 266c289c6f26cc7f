namespace Daldevel.RemoteDesktopManager.Business
{
    public enum RDPLogOffMethod
    {
        KeyboardMacro,
        SendMacroKeys
    }
}
