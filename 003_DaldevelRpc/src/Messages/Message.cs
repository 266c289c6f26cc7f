/*
 * Holds the 8-byte common header: a 4-byte size, the type byte, the byte where the payload starts,
 * and 16 bits of flags. Subclasses call the base Serialize and Deserialize first, then add their
 * own fields, and raise Offset when they extend the header.
 */
using Daldevel.Rpc.Enums;
using Daldevel.Rpc.Serialization;

namespace Daldevel.Rpc.Messages
{
    class Message : ISerializable
    {
        public Message(MessageType type)
        {
            Type = type;
            Offset = 8;
        }

        public HeaderFlags Flags { get; set; }
        public byte Offset { get; set; }
        public uint Size { get; set; }
        public MessageType Type { get; set; }

        public virtual void Deserialize(CustomBinaryReader reader)
        {
            Size = reader.ReadUInt32();
            Type = (MessageType)reader.ReadByte();
            Offset = reader.ReadByte();
            Flags = (HeaderFlags)reader.ReadUInt16();
        }

        public virtual void Serialize(CustomBinaryWriter writer)
        {
            // Serialize never writes the Size property; the size slot comes from the writer's
            // length prefix that is started here.
            writer.BeginLengthPrefix(CustomBinaryWriter.LengthType.UInt);
            writer.Write((byte)Type);
            writer.Write(Offset);
            writer.Write((ushort)Flags);
        }

        public override string ToString()
        {
            return Type.ToString();
        }
    }
}
