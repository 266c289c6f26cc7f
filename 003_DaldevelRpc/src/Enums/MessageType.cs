/*
 * Assigns the byte code that each message kind carries in its header.
 */
namespace Daldevel.Rpc.Enums
{
    enum MessageType : byte
    {
        Handshake = 0,
        Register = 11,
        Call = 21,
        Result = 22
    }
}
