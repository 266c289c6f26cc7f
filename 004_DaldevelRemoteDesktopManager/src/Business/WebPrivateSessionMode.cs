namespace Daldevel.RemoteDesktopManager.Business
{
    public enum WebPrivateSessionMode
    {
        Memory
    }
}
