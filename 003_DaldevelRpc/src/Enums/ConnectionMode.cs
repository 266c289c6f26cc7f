/*
 * Enumerates two connection modes: simplex is zero and duplex is one.
 */
namespace Daldevel.Rpc.Enums
{
    enum ConnectionMode
    {
        Simplex = 0,
        Duplex = 1,
    }
}
