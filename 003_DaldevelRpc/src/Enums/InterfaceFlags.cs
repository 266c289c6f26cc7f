/*
 * Defines one interface flag, Implemented, as bit zero.
 */
using System;

namespace Daldevel.Rpc.Enums
{
    [Flags]
    enum InterfaceFlags : ushort
    {
        Implemented = 1 << 0,
    }
}
