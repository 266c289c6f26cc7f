/*
 * Describes a copy whose source paths and destination directory are both remote, under the given
 * conflict mode.
 */
namespace Daldevel.Protocols.Core;

internal class TransferCopy : TransferResumable
{
    public TransferCopy(string[] source, string destinationDir, TransferMode mode)
        : base(source, true, destinationDir, true, mode)
    {
    }
}
