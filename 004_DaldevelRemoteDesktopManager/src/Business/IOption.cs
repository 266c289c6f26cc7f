namespace Daldevel.RemoteDesktopManager.Business
{
    public interface IOption
    {
    }
}
