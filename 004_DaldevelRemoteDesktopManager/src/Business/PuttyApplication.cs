namespace Daldevel.RemoteDesktopManager.Business
{
    public enum PuttyApplication
    {
        Internal
    }
}
