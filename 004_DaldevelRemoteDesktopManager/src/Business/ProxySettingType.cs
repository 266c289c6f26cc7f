namespace Daldevel.RemoteDesktopManager.Business
{
    public enum ProxySettingType
    {
        Default
    }
}
