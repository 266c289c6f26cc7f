/*
 * Contract for anything that can supply an Interface description.
 */
namespace Daldevel.Rpc.Structures
{
    interface IInterfaceProvider
    {
        Interface GetInterface();
    }
}
