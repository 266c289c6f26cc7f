using Daldevel.Rpc.Messages;
using Daldevel.Rpc.Misc;

namespace Daldevel.Rpc.Transport
{
    /// <summary>
    /// A client connected to a server
    /// </summary>
    class ConnectedClient
    {
        public ConnectedClient(BaseConnection connection)
        {
            Connection = connection;
            Connection.OnMessage += (sender, message) => OnMessage?.Invoke(this, message);
        }

        public delegate void ClientMessageEventHandler(ConnectedClient client, Message message);
        public event ClientMessageEventHandler OnMessage;

        public BaseConnection Connection { get; }
        public InterfaceCollection RegisteredInterfaces { get; } = new InterfaceCollection();
    }
}
