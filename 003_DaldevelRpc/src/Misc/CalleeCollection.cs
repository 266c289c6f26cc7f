/*
 * Keeps callee objects by interface ID, pairing each interface with the object that runs its
 * calls.
 */
using Daldevel.Rpc.Structures;

namespace Daldevel.Rpc.Misc
{
    class CalleeCollection : InterfaceCollection<TargetedInterface> 
    {
        public void Set(Interface @interface, object callee)
        {
            Set(new TargetedInterface(@interface, callee));
        }
    }
}
