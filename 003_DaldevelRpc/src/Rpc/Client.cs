using System;
using System.Linq;

using Daldevel.Rpc.Enums;
using Daldevel.Rpc.Messages;
using Daldevel.Rpc.Serialization;
using Daldevel.Rpc.Structures;
using Daldevel.Rpc.Transport;

namespace Daldevel.Rpc.Rpc
{
    public class Client : Peer
    {
        private readonly BaseConnection connection;

        public Client(ClientSettings settings, IArgumentSerializer argumentSerializer = null) : base(argumentSerializer ?? new MsgPackArgumentSerializer())
        {
            connection = settings.Connect();
            connection.OnMessage += Connection_OnMessage;
            connection.OnDisconnection += Connection_OnDisconnection;
            connection.Start();

            if (!connection.DoClientHandshake())
            {
                this.HandleError("Handshake failed");
            }
        }

        public event ConnectionEventHandler OnDisconnection;

        public override void Close()
        {
            connection.Stop();
        }

        internal override BaseConnection[] GetConnections()
        {
            return connection.Connected ? new[] { connection } : Array.Empty<BaseConnection>();
        }

        internal override Interface ResolveProxyInterface(Type type, bool implemented)
        {
            Interface definition = Interface.CreateDefinition(type);

            if (implemented)
            {
                definition.Flags |= InterfaceFlags.Implemented;
            }

            BaseConnection.MessageInterceptor<RegisterMessage> interceptor = connection.InterceptRegisterMessage(definition.Name);

            if (interceptor == null)
            {
                this.HandleError($"Interface {definition.Name} could not be registered because the connection is closed");
                return null;
            }

            connection.Send(new RegisterMessage(definition));

            if (!interceptor.Wait() || interceptor.Result == null)
            {
                this.HandleError($"Interface {definition.Name} could not be registered");
                return null;
            }

            return interceptor.Result.Interfaces.FirstOrDefault();
        }

        private void Connection_OnDisconnection(BaseConnection sender)
        {
            OnDisconnection?.Invoke(this);
        }

        private void Connection_OnMessage(BaseConnection sender, Message message)
        {
            if (message is CallMessage callMessage)
            {
                this.HandleCallMessage(sender, callMessage);
            }
        }
    }
}
