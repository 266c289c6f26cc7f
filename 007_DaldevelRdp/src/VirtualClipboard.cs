/*
 * Declares an internal class that has no members, state or behaviour.
 */
using Daldevel.Rdp.Native;

namespace Daldevel.Rdp
{
    internal class VirtualClipboard
    {
    }
}
