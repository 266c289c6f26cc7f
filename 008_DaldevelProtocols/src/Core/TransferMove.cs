namespace Daldevel.Protocols.Core;

// Move selected files or a directory tree.
internal class TransferMove : TransferResumable
{
    public TransferMove(string[] source, string destinationDir, TransferMode mode)
        : base(source, true, destinationDir, true, mode)
    {
    }
}
