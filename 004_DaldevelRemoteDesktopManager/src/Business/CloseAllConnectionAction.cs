namespace Daldevel.RemoteDesktopManager.Business
{
    public enum CloseAllConnectionAction
    {
        Close,
        NoPromptAll
    }
}
