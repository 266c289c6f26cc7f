/*
 * Announces a set of interfaces. After the common header, it writes the Interface array through
 * the writer and reads it back through the reader's array support. The parameterless constructor
 * starts with an empty array, so ToString and Serialize work before Deserialize runs.
 */
using System;
using System.Linq;
using Daldevel.Rpc.Enums;
using Daldevel.Rpc.Serialization;
using Daldevel.Rpc.Structures;

namespace Daldevel.Rpc.Messages
{
    class RegisterMessage : Message
    {
        public RegisterMessage(params Interface[] interfaces)
            : base(MessageType.Register)
        {
            Interfaces = interfaces;
        }

        public RegisterMessage()
            : this(Array.Empty<Interface>())
        {
        }

        public Interface[] Interfaces { get; private set; }

        public override void Deserialize(CustomBinaryReader reader)
        {
            base.Deserialize(reader);
            // Replaces whatever array the constructor set with the array that was read.
            Interfaces = reader.ReadArray<Interface>();
        }

        public override void Serialize(CustomBinaryWriter writer)
        {
            base.Serialize(writer);
            writer.Write(Interfaces);
        }

        public override string ToString()
        {
            return base.ToString() + " Interfaces={ " + string.Join(", ", Interfaces.Select(i => i.Name)) + " }";
        }
    }
}
