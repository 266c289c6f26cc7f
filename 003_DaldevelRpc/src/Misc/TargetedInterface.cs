/*
 * Pairs an interface description with the object that carries out its procedures, exposing the
 * description so callee collections can index it.
 */
using Daldevel.Rpc.Structures;

namespace Daldevel.Rpc.Misc
{
    class TargetedInterface : IInterfaceProvider
    {
        public TargetedInterface(Interface @interface, object target)
        {
            Interface = @interface;
            Target = target;
        }

        public object Target { get; }
        private Interface Interface { get; }

        public Interface GetInterface()
        {
            return Interface;
        }
    }
}
