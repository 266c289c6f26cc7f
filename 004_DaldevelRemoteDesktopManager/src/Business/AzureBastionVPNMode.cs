namespace Daldevel.RemoteDesktopManager.Business
{
    public enum AzureBastionVPNMode
    {
        AmazonNet,
        ForceDisconnect
    }
}
