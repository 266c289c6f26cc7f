/*
 * Downloads remote sources either into a local directory under a conflict mode or, through the
 * second constructor, to one exact local file path.
 */
namespace Daldevel.Protocols.Core;

internal class TransferGet : TransferResumable
{
    public TransferGet(string[] source, string destinationDir, TransferMode mode)
        : base(source, true, destinationDir, false, mode)
    {
    }

    // Overload for Download class.
    public TransferGet(string[] source, string destPath)
        : base(source, destPath)
    {
    }
}
