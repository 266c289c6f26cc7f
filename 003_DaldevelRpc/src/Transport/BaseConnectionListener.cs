/*
 * Base for listeners that accept incoming transports, wrap each one as a BaseConnection and hand
 * it to OnConnection subscribers.
 */
namespace Daldevel.Rpc.Transport
{
    abstract class BaseConnectionListener
    {
        public delegate void BaseConnectionEventHandler(object sender, BaseConnection connection);
        public event BaseConnectionEventHandler OnConnection;

        public abstract void Start();
        public abstract void Stop();

        protected void HandleConnection(BaseConnection connection)
        {
            OnConnection?.Invoke(this, connection);
        }
    }
}
