using System;
using System.Runtime.InteropServices;

namespace Daldevel.Rdp.Native
{
    /// <summary>
    /// One entry of a server format list, with its own copy of the format name.
    /// </summary>
    internal class CliprdrFormat : IDisposable
    {
        public uint FormatId { get; }

        public IntPtr FormatName { get; private set; }

        public CliprdrFormat(CLIPRDR_FORMAT format)
        {
            FormatId = format.formatId;
            FormatName = format.formatName.Strdup();
        }

        public void Dispose()
        {
            if (FormatName != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(FormatName);
                FormatName = IntPtr.Zero;
            }
        }
    }

    internal static class CliprdrFormatListExtensions
    {
        internal static CliprdrFormat[] ToArray(this CLIPRDR_FORMAT_LIST formatList)
        {
            var formats = new CliprdrFormat[formatList.numFormats];
            int size = Marshal.SizeOf<CLIPRDR_FORMAT>();

            for (int i = 0; i < formats.Length; i++)
            {
                var format = Marshal.PtrToStructure<CLIPRDR_FORMAT>(IntPtr.Add(formatList.formats, i * size));
                formats[i] = new CliprdrFormat(format);
            }

            return formats;
        }
    }
}
