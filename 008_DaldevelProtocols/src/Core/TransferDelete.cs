namespace Daldevel.Protocols.Core;

// Delete selected files or a directory tree.
internal class TransferDelete : TransferResumable
{
    public TransferDelete(string[] source) : base(source, true, string.Empty, false, TransferMode.TRANSFER_MODE_NORMAL)
    {
    }
}
