/*
 * Base for server transport settings; subclasses build the listener Server starts.
 */
using Daldevel.Rpc.Transport;

namespace Daldevel.Rpc.Rpc
{
    public abstract class ServerSettings
    {
        internal abstract ConnectionListener CreateListener();
    }
}
