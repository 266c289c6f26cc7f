namespace Daldevel.RemoteDesktopManager.Business
{
    public enum AmazonRegionEndpoint
    {
        CACentral1,
        US_WEST_2
    }
}
