using System.Reflection;
using Daldevel.Rpc.Serialization;

namespace Daldevel.Rpc.Structures
{
    class Procedure : ISerializable
    {
        public ushort ID { get; set; }
        public MethodInfo MethodInfo { get; set; }
        public string Name { get; set; }

        public void Deserialize(CustomBinaryReader reader)
        {
            ID = reader.ReadUInt16();
            Name = reader.ReadString();
        }

        public void Serialize(CustomBinaryWriter writer)
        {
            writer.Write(ID);
            writer.Write(Name);
        }
    }
}
