/*
 * Holds the remote directory to create, with all trailing slashes trimmed, so "a/b//" becomes
 * "a/b".
 */
namespace Daldevel.Protocols.Core;

internal class TransferNewDir : Transfer
{
    // Path without final slash.
    public readonly string destPath;

    public TransferNewDir(string newDir)
    {
        destPath = newDir.TrimEnd('/');
    }
}
