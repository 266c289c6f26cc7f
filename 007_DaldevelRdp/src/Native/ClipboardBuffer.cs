using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;
using Foundation;

namespace Daldevel.Rdp.Native
{
    /// <summary>
    /// Clipboard data in native memory that the buffer owns and frees on Dispose.
    /// </summary>
    internal class ClipboardBuffer : IDisposable
    {
        public IntPtr Handle { get; private set; }

        public uint Length { get; private set; }

        public bool HasData => Handle != IntPtr.Zero && Length > 0;

        protected ClipboardBuffer(uint length)
        {
            if (length > 0)
            {
                Handle = Marshal.AllocHGlobal((int)length);
                unsafe
                {
                    new Span<byte>((void*)Handle, (int)length).Clear();
                }
            }

            Length = length;
        }

        public static ClipboardBuffer Empty() => new ClipboardBuffer(0);

        public static ClipboardBuffer WithLength(uint length) => new ClipboardBuffer(length);

        public static ClipboardBuffer From(IntPtr data, uint length) => CopyFrom(data, length);

        public static ClipboardBuffer CopyFrom(IntPtr data, uint length)
        {
            if (data == IntPtr.Zero || length == 0)
            {
                return Empty();
            }

            var buffer = new ClipboardBuffer(length);
            data.CopyTo(buffer.Handle, (int)length, (int)length);
            return buffer;
        }

        public static ClipboardBuffer From(byte[] data)
        {
            var buffer = new ClipboardBuffer((uint)data.Length);
            if (data.Length > 0)
            {
                Marshal.Copy(data, 0, buffer.Handle, data.Length);
            }
            return buffer;
        }

        protected virtual void Dispose(bool disposing)
        {
            if (Handle != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(Handle);
                Handle = IntPtr.Zero;
                Length = 0;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~ClipboardBuffer()
        {
            Dispose(false);
        }
    }

    /// <summary>
    /// A FileGroupDescriptorW of local files, with the local path of each descriptor in list order.
    /// </summary>
    internal class ClipboardBufferFileList : ClipboardBuffer
    {
        private readonly List<string> paths = new List<string>();

        private ClipboardBufferFileList(uint length) : base(length)
        {
        }

        public new static ClipboardBufferFileList Empty() => new ClipboardBufferFileList(0);

        public new static ClipboardBufferFileList WithLength(uint length) => new ClipboardBufferFileList(length);

        public void Add(string path) => paths.Add(path);

        public int Count() => paths.Count;

        public string this[int index] => paths[index];
    }

    /// <summary>
    /// The server's FileGroupDescriptorW turned into a property list of local paths under a temporary folder,
    /// each file filled on demand by its PasteboardFileContentsRequest.
    /// </summary>
    internal class ClipboardBufferFileRequest : ClipboardBuffer
    {
        internal PasteboardFileRequestContainer FileRequestContainer { get; private set; }

        private ClipboardBufferFileRequest(uint length) : base(length)
        {
        }

        internal static bool TryFromFileGroupDescriptor(IntPtr data, uint size, PasteboardCliprdr cliprdr, out ClipboardBuffer buffer)
        {
            buffer = Empty();
            int descriptorSize = Marshal.SizeOf<CLIPRDR_FILEDESCRIPTOR>();

            if (data == IntPtr.Zero || size < sizeof(uint))
            {
                return false;
            }

            uint count = (uint)Marshal.ReadInt32(data);

            if (count == 0 || (ulong)count * (ulong)descriptorSize > size - sizeof(uint))
            {
                return false;
            }

            var container = new PasteboardFileRequestContainer();
            var topLevel = new List<string>();

            for (int i = 0; i < count; i++)
            {
                var descriptor = Marshal.PtrToStructure<CLIPRDR_FILEDESCRIPTOR>(IntPtr.Add(data, sizeof(uint) + i * descriptorSize));
                var name = Encoding.Unicode.GetString(descriptor.fileName).TrimFromZero();
                var flags = (FileDescriptorFlags)descriptor.flags;

                bool directory = flags.HasFlag(FileDescriptorFlags.FILEDESCRIPTORS_ATTRIBUTES) &&
                                 ((FileAttributes)descriptor.fileAttributes).HasFlag(FileAttributes.FILE_ATTRIBUTE_DIRECTORY);
                ulong? fileSize = flags.HasFlag(FileDescriptorFlags.FILEDESCRIPTORS_FILESIZE)
                    ? Utilities.MakeULONG(descriptor.fileSizeLow, descriptor.fileSizeHigh)
                    : null;
                NSDate modificationDate = flags.HasFlag(FileDescriptorFlags.FILEDESCRIPTORS_WRITESTIME)
                    ? (NSDate)DateTime.FromFileTimeUtc((long)descriptor.lastWriteTime)
                    : null;

                if (string.IsNullOrEmpty(name))
                {
                    container.Dispose();
                    return false;
                }

                container.Add(i, name, modificationDate, fileSize, directory, cliprdr.SendFileContentsRequest);

                if (name.IndexOf('\\') < 0 && name.IndexOf('/') < 0)
                {
                    topLevel.Add(Path.Combine(container.RootDirectory, name));
                }
            }

            var plist = new StringBuilder();
            plist.Append("<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<plist version=\"1.0\">\n<array>\n");
            foreach (var path in topLevel)
            {
                plist.Append("\t<string>").Append(SecurityElement.Escape(path)).Append("</string>\n");
            }
            plist.Append("</array>\n</plist>\n");

            var bytes = Encoding.UTF8.GetBytes(plist.ToString());
            var request = new ClipboardBufferFileRequest((uint)bytes.Length) { FileRequestContainer = container };
            Marshal.Copy(bytes, 0, request.Handle, bytes.Length);
            buffer = request;
            return true;
        }
    }

    internal delegate ClipboardBuffer ConversionFunction(uint from, IntPtr data, uint size);

    internal readonly struct ClipboardFormatterKey : IEquatable<ClipboardFormatterKey>
    {
        public uint From { get; }

        public uint To { get; }

        public ClipboardFormatterKey(uint from, uint to)
        {
            From = from;
            To = to;
        }

        public bool Equals(ClipboardFormatterKey other) => From == other.From && To == other.To;

        public override bool Equals(object obj) => obj is ClipboardFormatterKey other && Equals(other);

        public override int GetHashCode() => HashCode.Combine(From, To);
    }

    /// <summary>
    /// Conversion functions between clipboard formats, by (from, to) format id.
    /// </summary>
    internal class ClipboardFormatters
    {
        private readonly Dictionary<ClipboardFormatterKey, ConversionFunction> functions = new Dictionary<ClipboardFormatterKey, ConversionFunction>();

        public void SetConversionFunction(uint from, uint to, ConversionFunction function)
        {
            functions[new ClipboardFormatterKey(from, to)] = function;
        }

        public IEnumerable<ClipboardFormatterKey> GetConversions() => functions.Keys.ToArray();

        public IEnumerable<uint> GetConversionsFrom(uint from) => functions.Keys.Where(x => x.From == from).Select(x => x.To).ToArray();

        public IEnumerable<uint> GetConversionsTo(uint to) => functions.Keys.Where(x => x.To == to).Select(x => x.From).ToArray();

        public bool TryGetConversionFunction(uint from, uint to, out ConversionFunction function)
        {
            return functions.TryGetValue(new ClipboardFormatterKey(from, to), out function);
        }

        public ConversionFunction GetConversionFunction(uint from, uint to) => functions[new ClipboardFormatterKey(from, to)];

        public ClipboardBuffer InvokeConversionFunction(uint from, IntPtr data, uint size, ConversionFunction function)
        {
            return function(from, data, size) ?? ClipboardBuffer.Empty();
        }
    }
}
