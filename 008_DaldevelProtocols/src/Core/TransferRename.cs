/*
 * Renames a remote item within its own directory; the mode sets conflict detection or overwrite,
 * and any other mode sets neither.
 */
namespace Daldevel.Protocols.Core;

internal class TransferRename : TransferResumable
{
    public TransferRename(string oldpath, string newName, TransferMode mode) : base(oldpath, newName)
    {
        isDetectingConflict = mode == TransferMode.TRANSFER_MODE_DETECT_CONFLICTS;
        isOverwrite = mode == TransferMode.TRANSFER_MODE_OVERWRITE;
    }
}
