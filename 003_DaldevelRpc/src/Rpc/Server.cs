/*
 * RPC server that accepts connections from a settings-built listener and answers client messages.
 * Register messages add the client's interfaces to the shared collection, echo them back flagged
 * as a response and raise OnRegister; Call messages go to the base call handling. In Duplex mode
 * listening stops after the first client, so only that client can be served; allowing multiple
 * clients switches to Simplex, which keeps listening but disables proxy creation.
 */
using System.Net;

using Daldevel.Rpc.Messages;
using Daldevel.Rpc.Proxy;
using Daldevel.Rpc.Serialization;
using Daldevel.Rpc.Structures;
using Daldevel.Rpc.Transport;
using System.Linq;
using Daldevel.Rpc.Enums;

namespace Daldevel.Rpc.Rpc
{
    public class Server : Peer
    {
        private readonly ConnectionListener listener;

        /// <summary>
        /// Without a serializer the MessagePack one is used; handlers are attached before Start so
        /// no early connection is missed.
        /// </summary>
        public Server(ServerSettings settings, bool allowMultipleClients = false, IArgumentSerializer argumentSerializer = null) : base(argumentSerializer ?? new MsgPackArgumentSerializer())
        {
            if (allowMultipleClients)
            {
                ConnectionMode = ConnectionMode.Simplex;
            }

            listener = settings.CreateListener();
            listener.OnConnection += Listener_OnConnection;
            listener.OnDisconnection += Listener_OnDisconnection;

            listener.Start();
        }

        public event ServerConnectionEventHandler OnConnection;
        public event ServerConnectionEventHandler OnDisconnection;
        public event ServerRegisterEventHandler OnRegister;
        /// <summary>
        /// Only a TCP listener has a port; pipe listeners and unbound sockets give 0.
        /// </summary>
        public int Port => (listener.Listener as TcpConnectionListener)?.TcpListener?.Server.LocalEndPoint is IPEndPoint iPEndPoint ? iPEndPoint.Port : 0;

        public override void Close()
        {
            // The listener stops first so no new connection can arrive while existing ones are
            // stopped.
            listener.Stop();

            foreach (var connection in listener.Connections)
            {
                connection.Stop();
            }
        }

        internal override BaseConnection[] GetConnections()
        {
            return listener.Connections;
        }

        /// <summary>
        /// On the server the local type is the authority, so the definition is built from it and
        /// added directly.
        /// </summary>
        internal override Interface ResolveProxyInterface(System.Type type, bool implemented)
        {
            Interface proxyInterface = Interface.CreateDefinition(type);
            interfaces.Add(proxyInterface);
            return proxyInterface;
        }

        private void Client_OnMessage(ConnectedClient client, Message message)
        {
            switch (message.Type)
            {
                case MessageType.Register:
                    this.HandleRegisterMessage(client, message as RegisterMessage);
                    break;

                case MessageType.Call:
                    this.HandleCallMessage(client.Connection, message as CallMessage);
                    break;
                default:
                    // Any unexpected message type closes the whole server, not just the sending
                    // client.
                    Close();
                    break;
            }
        }

        private void HandleRegisterMessage(ConnectedClient client, RegisterMessage message)
        {
            foreach (var @interface in message.Interfaces)
            {
                // Add returns the entry already stored under that name, so each interface in the
                // message takes on the server's IDs before it is echoed back.
                @interface.LoadFromResponse(interfaces.Add(@interface));
            }

            // Only interfaces the client marks as implemented are recorded for that client.
            client.RegisteredInterfaces.SetRange(message.Interfaces.Where(i => i.Flags.HasFlag(InterfaceFlags.Implemented)).ToArray());
            message.Flags = message.Flags | HeaderFlags.Response;
            client.Connection.Send(message);

            foreach (var @interface in message.Interfaces)
            {
                OnRegister?.Invoke(this, @interface.Name);
            }
        }

        private void Listener_OnConnection(ConnectedClient client)
        {
            // In Duplex mode the first client stops the listener, so later clients are not
            // accepted.
            if (ConnectionMode == ConnectionMode.Duplex)
            {
                listener.Stop();
            }

            client.OnMessage += Client_OnMessage;

            // A failed handshake is only reported; the client stays attached and OnConnection
            // still fires.
            if (!client.Connection.DoServerHandshake())
            {
                this.HandleError("Handshake failed");
            }

            OnConnection?.Invoke(this);
        }

        private void Listener_OnDisconnection(ConnectedClient client)
        {
            OnDisconnection?.Invoke(this);
        }

        public delegate void ServerConnectionEventHandler(Server server);
        public delegate void ServerRegisterEventHandler(Server server, string interfaceName);
    }
}
