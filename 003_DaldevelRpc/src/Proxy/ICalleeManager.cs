/*
 * Contract for registering a callee object with a manager.
 */
namespace Daldevel.Rpc.Proxy
{
    public interface ICalleeManager
    {
        void RegisterCallee(object callee);
    }
}
