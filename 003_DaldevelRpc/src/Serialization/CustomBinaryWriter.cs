using System.Collections.Generic;
using System.IO;

namespace Daldevel.Rpc.Serialization
{
    class CustomBinaryWriter : BinaryWriter
    {
        private readonly Stack<(long Position, LengthType Type)> lengthPrefixes = new Stack<(long Position, LengthType Type)>();

        public CustomBinaryWriter(Stream stream)
            : base(stream)
        {
        }

        public enum LengthType
        {
            Byte,
            UShort,
            UInt,
        }

        public void BeginLengthPrefix(LengthType type)
        {
            lengthPrefixes.Push((BaseStream.Position, type));
            WriteLength(type, 0);
        }

        public void EndAllLengthPrefixes()
        {
            long end = BaseStream.Position;

            while (lengthPrefixes.Count > 0)
            {
                var prefix = lengthPrefixes.Pop();
                BaseStream.Seek(prefix.Position, SeekOrigin.Begin);
                WriteLength(prefix.Type, end - prefix.Position);
            }

            BaseStream.Seek(end, SeekOrigin.Begin);
        }

        public void Write<T>(T[] items) where T : ISerializable
        {
            Write(items.Length);

            foreach (T item in items)
            {
                item.Serialize(this);
            }
        }

        private void WriteLength(LengthType type, long length)
        {
            switch (type)
            {
                case LengthType.Byte: Write((byte)length); break;
                case LengthType.UShort: Write((ushort)length); break;
                default: Write((uint)length); break;
            }
        }
    }
}
