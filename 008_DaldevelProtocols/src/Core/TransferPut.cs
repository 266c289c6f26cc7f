/*
 * Uploads local source paths to a remote destination directory, under the given conflict mode.
 */
namespace Daldevel.Protocols.Core;

internal class TransferPut : TransferResumable
{
    public TransferPut(string[] source, string destinationDir, TransferMode mode)
        : base(source, false, destinationDir, true, mode)
    {
    }
}
