namespace Daldevel.Protocols.Core;

// Check if we're actually still connected.
internal class TransferIsConnected : Transfer
{
    public string destPath; // path without final slash
    public bool isDirectory;

    public TransferIsConnected(string item)
    {
        destPath = item.RemoveSlashTerminator(true, out isDirectory);
    }
}
