/*
 * Contract for handling a proxy call, given the interface name, procedure name, arguments and
 * method.
 */
using System.Reflection;

namespace Daldevel.Rpc.Proxy
{
    public interface IProxyCallbackHandler
    {
        object HandleProxyCallback(string interfaceName, string procedureName, object[] parameters,
            MethodBase methodBase);
    }
}
