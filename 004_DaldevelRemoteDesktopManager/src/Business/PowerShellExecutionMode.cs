namespace Daldevel.RemoteDesktopManager.Business
{
    public enum PowerShellExecutionMode
    {
        Bypass,
        Embedded
    }
}
