namespace Daldevel.RemoteDesktopManager.Business
{
    public enum VMWareRemoteConnectionType
    {
        WebRemoteConnectionURI
    }
}
