using System;
using System.Linq;
using System.Reflection;
using Daldevel.Rpc.Attributes;
using Daldevel.Rpc.Enums;
using Daldevel.Rpc.Serialization;

namespace Daldevel.Rpc.Structures
{
    class Interface : IInterfaceProvider, ISerializable
    {
        public InterfaceFlags Flags { get; set; }
        public ushort ID { get; set; }
        public string Name { get; set; }
        public Procedure[] Procedures { get; set; } = Array.Empty<Procedure>();

        /// <summary>
        /// Definition of the interface that a type (the interface itself, a proxy or a callee) is called through
        /// </summary>
        public static Interface CreateDefinition(Type type)
        {
            Type interfaceType = GetInterfaceType(type);

            return new Interface
            {
                Name = interfaceType.Name,
                Procedures = interfaceType.GetMethods().Select(m => new Procedure { Name = m.Name, MethodInfo = m }).ToArray(),
            };
        }

        public static string GetInterfaceName(Type type)
        {
            return GetInterfaceType(type).Name;
        }

        public void Deserialize(CustomBinaryReader reader)
        {
            ID = reader.ReadUInt16();
            Flags = (InterfaceFlags)reader.ReadUInt16();
            Name = reader.ReadString();
            Procedures = reader.ReadArray<Procedure>();
        }

        public Interface GetInterface()
        {
            return this;
        }

        /// <summary>
        /// Takes the IDs that the remote peer gave to this interface and its procedures
        /// </summary>
        public void LoadFromResponse(Interface response)
        {
            ID = response.ID;

            for (int i = 0; i < Procedures.Length && i < response.Procedures.Length; i++)
            {
                Procedures[i].ID = response.Procedures[i].ID;
            }
        }

        public void Serialize(CustomBinaryWriter writer)
        {
            writer.Write(ID);
            writer.Write((ushort)Flags);
            writer.Write(Name);
            writer.Write(Procedures);
        }

        private static Type GetInterfaceType(Type type)
        {
            if (type.IsInterface)
            {
                return type;
            }

            Type[] interfaces = type.GetInterfaces();
            return interfaces.FirstOrDefault(i => i.IsDefined(typeof(RpcAttribute), false)) ?? interfaces.FirstOrDefault() ?? type;
        }
    }
}
