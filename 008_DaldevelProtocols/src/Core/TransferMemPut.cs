namespace Daldevel.Protocols.Core;

// Upload a memory buffer to a remote file.
internal class TransferMemPut : TransferResumable
{
    // Source memory buffer.
    public readonly byte[] buffer;

    public TransferMemPut(string destPath, byte[] buffer) : base(destPath)
    {
        this.buffer = buffer;
        size = buffer.Length;
        sourceItems[0].size = buffer.Length;
    }
}
