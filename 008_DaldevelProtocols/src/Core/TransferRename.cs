namespace Daldevel.Protocols.Core;

internal class TransferRename : TransferResumable
{
    public TransferRename(string oldpath, string newName, TransferMode mode) : base(oldpath, newName)
    {
    }
}
