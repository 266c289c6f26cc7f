namespace Daldevel.RemoteDesktopManager.Business
{
    public enum JumpDisplayClue
    {
        None
    }
}
