namespace Daldevel.RemoteDesktopManager.Business
{
    public enum IntelAMTWebSecurityType
    {
        Default,
        Plain
    }
}
