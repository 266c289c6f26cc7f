/*
 * Carries no data of its own; the type alone identifies this request.
 */
namespace Daldevel.Protocols.Core;

internal class TransferEmptyTrash : Transfer
{
    public TransferEmptyTrash()
    {
    }
}
