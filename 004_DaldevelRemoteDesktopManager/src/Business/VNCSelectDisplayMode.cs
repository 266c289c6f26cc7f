namespace Daldevel.RemoteDesktopManager.Business
{
    public enum VNCSelectDisplayMode
    {
        AskEveryTime,
        Integrated
    }
}
