/*
 * Defines byte-sized error codes; the two nonzero codes are single bits, and None shares zero with
 * Internal.
 */
namespace Daldevel.Rpc.Enums
{
    public enum Error : byte
    {
        Internal = 0,
        InterfaceID = 1 << 0,
        ProcedureID = 1 << 1,
        None = Internal,
        InterfaceNotFound = InterfaceID,
        ProcedureNotFound = ProcedureID,
    }
}
