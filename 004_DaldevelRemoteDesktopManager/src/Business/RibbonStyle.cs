namespace Daldevel.RemoteDesktopManager.Business
{
    public enum RibbonStyle
    {
        OfficeWhite
    }
}
