/*
 * Defines the role bits a peer announces: callee is bit zero and caller is bit one.
 */
using System;

namespace Daldevel.Rpc.Enums
{
    [Flags]
    public enum RoleFlags : ushort
    {
        Callee = 1 << 0,
        Caller = 1 << 1,
    }
}
