namespace Daldevel.Rdp
{
    public enum ClipboardOperation
    {
        ClientCopy,
        ClientPaste,
        ServerCopy,
        ServerPaste,
    }
}
