namespace Daldevel.RemoteDesktopManager.Business
{
    public enum KeyboardType
    {
        English,
        Smart
    }
}
