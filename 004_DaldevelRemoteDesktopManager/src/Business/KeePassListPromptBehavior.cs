namespace Daldevel.RemoteDesktopManager.Business
{
    public enum KeePassListPromptBehavior
    {
        Always
    }
}
