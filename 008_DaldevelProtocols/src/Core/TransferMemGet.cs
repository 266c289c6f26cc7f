/*
 * Downloads one remote file into a caller-supplied stream.
 */
using System.IO;

namespace Daldevel.Protocols.Core;

internal class TransferMemGet : TransferResumable
{
    // Destination memory stream.
    public readonly Stream stream;

    public TransferMemGet(Stream buffer, string sourcePath)
        : base(new[] {sourcePath}, true, "", false, TransferMode.TRANSFER_MODE_NORMAL)
    {
        stream = buffer;
        // The item size and the total both come from the stream's current length, so an empty
        // stream gives zero.
        sourceItems[0].size = buffer.Length;
        size = buffer.Length;
    }
}
