namespace Daldevel.RemoteDesktopManager.Business
{
    public enum StartupFormState
    {
        Minimized
    }
}
