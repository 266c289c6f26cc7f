/*
 * Defines the two top header flag bits, which mark a response and a failure.
 */
using System;

namespace Daldevel.Rpc.Enums
{
    [Flags]
    enum HeaderFlags : ushort
    {
        Response = 1 << 14,
        Failure = 1 << 15,
    }
}
