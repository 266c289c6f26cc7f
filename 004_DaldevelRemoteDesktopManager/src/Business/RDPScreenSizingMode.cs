namespace Daldevel.RemoteDesktopManager.Business
{
    public enum RDPScreenSizingMode
    {
        Desktop,
        ScaleBestFit
    }
}
