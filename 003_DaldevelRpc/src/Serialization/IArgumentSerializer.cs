/*
 * Contract for reading and writing an argument of a given type through a memory stream.
 */
using System;
using System.IO;

namespace Daldevel.Rpc.Serialization
{
    public interface IArgumentSerializer
    {
        object Deserialize(Type type, MemoryStream stream);
        void Serialize(object obj, Type type, MemoryStream stream);
    }
}
