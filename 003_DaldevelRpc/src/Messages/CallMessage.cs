/*
 * Builds and parses a call request. It has the 8-byte common header, then a second 8-byte header
 * holding a reserved word, the call ID, the interface ID and the procedure ID, then the raw
 * argument bytes. The outgoing constructor takes a fresh call ID from a counter shared across the
 * process. The parameterless constructor only prepares an empty instance for Deserialize.
 */
using System;
using Daldevel.Rpc.Enums;
using Daldevel.Rpc.Serialization;

namespace Daldevel.Rpc.Messages
{
    class CallMessage : Message
    {
        static readonly object callIDLock = new object();
        static ushort nextCallID = 1;

        public CallMessage()
            : base(MessageType.Call)
        {
            // Moves the payload start from 8 to 16 so that it covers the four ushort fields that
            // follow the common header.
            Offset += 8;
        }

        public CallMessage(ushort interfaceID, ushort procedureID, byte[] input)
            : this()
        {
            CallID = GetNewCallID();
            InterfaceID = interfaceID;
            ProcedureID = procedureID;
            Input = input;
        }

        public ushort CallID { get; set; }
        public byte[] Input { get; private set; }
        public ushort InterfaceID { get; private set; }
        public ushort ProcedureID { get; private set; }
        public ushort Reserved { get; private set; }

        public static ushort GetNewCallID()
        {
            // The lock stops concurrent callers from reading the same counter value before it is
            // incremented.
            lock (callIDLock)
            {
                var id = nextCallID;
                nextCallID++;
                return id;
            }
        }

        public override void Deserialize(CustomBinaryReader reader)
        {
            base.Deserialize(reader);

            Reserved = reader.ReadUInt16();
            CallID = reader.ReadUInt16();
            InterfaceID = reader.ReadUInt16();
            ProcedureID = reader.ReadUInt16();

            // The argument length is Size minus Offset; for example, Size 20 with Offset 16 leaves
            // 4 input bytes, and a difference of zero or less gives an empty array.
            var inputSize = (int)Size - Offset;
            Input = inputSize > 0 ? reader.ReadBytes(inputSize) : Array.Empty<byte>();
        }

        public override void Serialize(CustomBinaryWriter writer)
        {
            base.Serialize(writer);

            writer.Write(Reserved);
            writer.Write(CallID);
            writer.Write(InterfaceID);
            writer.Write(ProcedureID);

            // When Input is null, no payload bytes are written.
            if (Input is { })
            {
                writer.Write(Input, 0, Input.Length);
            }
        }

        public override string ToString()
        {
            return base.ToString() + $" {CallID.ToString().PadRight(3)} {InterfaceID}.{ProcedureID}";
        }
    }
}
