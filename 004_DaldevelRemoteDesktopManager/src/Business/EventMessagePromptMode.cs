namespace Daldevel.RemoteDesktopManager.Business
{
    public enum EventMessagePromptMode
    {
        Inherited,
        Automatic,
        MessageBox,
        SessionTabComment
    }
}
