using System;
using System.IO;
using MessagePack;
using MessagePack.Resolvers;

namespace Daldevel.Rpc.Serialization
{
    public class MsgPackArgumentSerializer : IArgumentSerializer
    {
        private static readonly MessagePackSerializerOptions options = ContractlessStandardResolver.Options;

        public object Deserialize(Type type, MemoryStream stream)
        {
            return MessagePackSerializer.Deserialize(type, stream, options);
        }

        public void Serialize(object obj, Type type, MemoryStream stream)
        {
            MessagePackSerializer.Serialize(type, stream, obj, options);
        }
    }
}
