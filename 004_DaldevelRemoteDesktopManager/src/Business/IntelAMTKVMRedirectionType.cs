namespace Daldevel.RemoteDesktopManager.Business
{
    public enum IntelAMTKVMRedirectionType
    {
        MicrosoftRDP,
        RFB,
        VNC
    }
}
