namespace Daldevel.RemoteDesktopManager.Business
{
    public enum NavigationToggleLocation
    {
        LeftTop,
        ToggleButtonRibbon
    }
}
