/*
 * Maps a message type byte to an empty message object that is ready for deserialization. Register,
 * Call, Result and Handshake get their own subclasses, and any other value falls back to a plain
 * Message that holds only the header.
 */
using Daldevel.Rpc.Messages;
using Daldevel.Rpc.Serialization;

namespace Daldevel.Rpc.Enums
{
    static class MessageTypeExtensions
    {
        internal static ISerializable CreateInstance(this MessageType type)
        {
            switch (type)
            {
                case MessageType.Register: return new RegisterMessage();
                case MessageType.Call: return new CallMessage();
                case MessageType.Result: return new ResultMessage();
                case MessageType.Handshake: return new HandshakeMessage();
                default: return new Message(type);
            }
        }
    }
}
