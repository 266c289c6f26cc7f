using System.IO;
using Daldevel.Rpc.Helpers;

namespace Daldevel.Rpc.Serialization
{
    class CustomBinaryReader : BinaryReader
    {
        public CustomBinaryReader(Stream stream)
            : base(stream)
        {
        }

        public T[] ReadArray<T>() where T : ISerializable
        {
            T[] items = new T[ReadInt32()];

            for (int i = 0; i < items.Length; i++)
            {
                if (!TypeHelper.TryCreateInstance(out T item))
                {
                    throw new InvalidDataException($"{typeof(T).Name} can't be created");
                }

                item.Deserialize(this);
                items[i] = item;
            }

            return items;
        }
    }
}
