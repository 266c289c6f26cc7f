using Daldevel.Rpc.Transport;

namespace Daldevel.Rpc.Rpc
{
    public abstract class ClientSettings
    {
        internal abstract BaseConnection Connect();
    }
}
