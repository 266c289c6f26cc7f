/*
 * Carries a peer's protocol version and role flags right after the common header, followed by four
 * padding bytes.
 */
using Daldevel.Rpc.Enums;
using Daldevel.Rpc.Serialization;

namespace Daldevel.Rpc.Messages
{
    class HandshakeMessage : Message
    {
        public HandshakeMessage()
            : base(MessageType.Handshake)
        {
        }

        public RoleFlags RoleFlags { get; set; }
        public byte VersionMajor { get; set; }
        public byte VersionMinor { get; set; }

        public override void Deserialize(CustomBinaryReader reader)
        {
            base.Deserialize(reader);

            VersionMajor = reader.ReadByte();
            VersionMinor = reader.ReadByte();
            RoleFlags = (RoleFlags)reader.ReadUInt16();
            // Consumes the padding that Serialize writes, so the reader ends at the end of the
            // message.
            reader.ReadInt32();
        }

        public override void Serialize(CustomBinaryWriter writer)
        {
            base.Serialize(writer);

            writer.Write(VersionMajor);
            writer.Write(VersionMinor);
            writer.Write((ushort)RoleFlags);
            // The literal 0 is an int; Deserialize reads it back with ReadInt32.
            writer.Write(0);
        }
    }
}
