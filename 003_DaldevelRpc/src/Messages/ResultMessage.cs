/*
 * Builds and parses the reply to a call. It echoes the call, interface and procedure IDs in the
 * same 16-byte layout that the call message uses, followed by output bytes. Every instance carries
 * the Response flag. The error constructor sends no output, sets Failure, and ORs the error code
 * into the low flag bits.
 */
using System;
using Daldevel.Rpc.Enums;
using Daldevel.Rpc.Serialization;

namespace Daldevel.Rpc.Messages
{
    class ResultMessage : Message
    {
        public ResultMessage()
            : base(MessageType.Result)
        {
            // The Response bit is set even on instances made for Deserialize, but the flags read
            // from the stream then replace it.
            Flags |= HeaderFlags.Response;
            Offset += 8;
        }

        public ResultMessage(ushort callID, ushort interfaceID, ushort procedureID, byte[] output)
            : this()
        {
            CallID = callID;
            InterfaceID = interfaceID;
            ProcedureID = procedureID;
            Output = output;
        }

        public ResultMessage(ushort callID, ushort interfaceID, ushort procedureID, Error error)
            : this()
        {
            CallID = callID;
            InterfaceID = interfaceID;
            ProcedureID = procedureID;
            Output = Array.Empty<byte>();
            Flags |= HeaderFlags.Failure;
            // Error codes sit below bit 14, so they never collide with Response or Failure; for
            // example, ProcedureNotFound gives 0x4000 | 0x8000 | 2 = 0xC002, while Internal adds
            // no bit.
            Flags |= (HeaderFlags)error;
        }

        public ushort CallID { get; set; }
        public ushort InterfaceID { get; set; }
        public byte[] Output { get; set; }
        public ushort ProcedureID { get; set; }
        public ushort Reserved { get; set; }

        public override void Deserialize(CustomBinaryReader reader)
        {
            base.Deserialize(reader);

            Reserved = reader.ReadUInt16();
            CallID = reader.ReadUInt16();
            InterfaceID = reader.ReadUInt16();
            ProcedureID = reader.ReadUInt16();

            // The output length is Size minus the 16-byte Offset; a result of zero or less gives
            // an empty array.
            var outputSize = (int)Size - Offset;
            Output = outputSize > 0 ? reader.ReadBytes(outputSize) : Array.Empty<byte>();
        }

        public override void Serialize(CustomBinaryWriter writer)
        {
            base.Serialize(writer);

            writer.Write(Reserved);
            writer.Write(CallID);
            writer.Write(InterfaceID);
            writer.Write(ProcedureID);

            // When Output is null, the message ends after the IDs.
            if (Output is { })
            {
                writer.Write(Output, 0, Output.Length);
            }
        }

        public override string ToString()
        {
            return base.ToString() + $" {CallID} {InterfaceID}.{ProcedureID}";
        }
    }
}
