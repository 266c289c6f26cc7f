using System;
using System.Runtime.InteropServices;

namespace Daldevel.Rdp.Native
{
    /// <summary>
    /// A clipboard store over WinPR's wClipboard: formats by id or name, data set in one format and read back in
    /// every format WinPR can synthesize from it (text/plain gives CF_TEXT and CF_UNICODETEXT, for example).
    /// </summary>
    internal class Clipboard : IDisposable
    {
        private readonly object sync = new object();

        private IntPtr handle;

        private IntPtr lastData;

        public Clipboard()
        {
            handle = ClipboardCreate();
        }

        public uint RegisterFormat(string name)
        {
            using CString cname = name;
            return RegisterFormat(cname.Handle);
        }

        public uint RegisterFormat(IntPtr name)
        {
            lock (sync)
            {
                return name == IntPtr.Zero ? 0 : ClipboardRegisterFormat(handle, name);
            }
        }

        public uint GetFormatId(string name)
        {
            using CString cname = name;

            lock (sync)
            {
                return ClipboardGetFormatId(handle, cname);
            }
        }

        public string GetFormatName(uint formatId) => GetFormatNamePtr(formatId).FromCString();

        public IntPtr GetFormatNamePtr(uint formatId)
        {
            lock (sync)
            {
                return ClipboardGetFormatName(handle, formatId);
            }
        }

        /// <summary>
        /// The formats the current data can be read in.
        /// </summary>
        public uint[] GetFormatIds()
        {
            lock (sync)
            {
                IntPtr ids = IntPtr.Zero;
                uint count = ClipboardGetFormatIds(handle, ref ids);

                try
                {
                    var result = new uint[count];

                    for (int i = 0; i < count; i++)
                    {
                        result[i] = (uint)Marshal.ReadInt32(ids, i * sizeof(uint));
                    }

                    return result;
                }
                finally
                {
                    NativeRdp.Ffi.free(ids);
                }
            }
        }

        public void Empty()
        {
            lock (sync)
            {
                ClipboardEmpty(handle);
            }
        }

        public bool SetData(uint formatId, byte[] data)
        {
            var pinned = GCHandle.Alloc(data, GCHandleType.Pinned);

            try
            {
                return SetData(formatId, pinned.AddrOfPinnedObject(), (uint)data.Length);
            }
            finally
            {
                pinned.Free();
            }
        }

        public bool SetData(uint formatId, IntPtr data, uint size)
        {
            lock (sync)
            {
                return ClipboardSetData(handle, formatId, data, size) != 0;
            }
        }

        public byte[] GetData(uint formatId)
        {
            lock (sync)
            {
                uint size = 0;
                IntPtr data = ClipboardGetData(handle, formatId, ref size);

                if (data == IntPtr.Zero)
                {
                    return null;
                }

                try
                {
                    var result = new byte[size];
                    Marshal.Copy(data, result, 0, (int)size);
                    return result;
                }
                finally
                {
                    NativeRdp.Ffi.free(data);
                }
            }
        }

        /// <summary>
        /// The data in native memory that stays valid until the next call or Dispose.
        /// </summary>
        public IntPtr GetDataPtr(uint formatId, ref uint size)
        {
            lock (sync)
            {
                NativeRdp.Ffi.free(lastData);
                size = 0;
                lastData = ClipboardGetData(handle, formatId, ref size);
                return lastData;
            }
        }

        public void Dispose()
        {
            lock (sync)
            {
                NativeRdp.Ffi.free(lastData);
                lastData = IntPtr.Zero;

                if (handle != IntPtr.Zero)
                {
                    ClipboardDestroy(handle);
                    handle = IntPtr.Zero;
                }
            }
        }

        [DllImport(NativeRdp.LibName)]
        private static extern IntPtr ClipboardCreate();

        [DllImport(NativeRdp.LibName)]
        private static extern void ClipboardDestroy(IntPtr clipboard);

        [DllImport(NativeRdp.LibName)]
        private static extern uint ClipboardRegisterFormat(IntPtr clipboard, IntPtr name);

        [DllImport(NativeRdp.LibName)]
        private static extern uint ClipboardGetFormatId(IntPtr clipboard, IntPtr name);

        [DllImport(NativeRdp.LibName)]
        private static extern IntPtr ClipboardGetFormatName(IntPtr clipboard, uint formatId);

        [DllImport(NativeRdp.LibName)]
        private static extern uint ClipboardGetFormatIds(IntPtr clipboard, ref IntPtr formatIds);

        [DllImport(NativeRdp.LibName)]
        private static extern int ClipboardEmpty(IntPtr clipboard);

        [DllImport(NativeRdp.LibName)]
        private static extern int ClipboardSetData(IntPtr clipboard, uint formatId, IntPtr data, uint size);

        [DllImport(NativeRdp.LibName)]
        private static extern IntPtr ClipboardGetData(IntPtr clipboard, uint formatId, ref uint size);
    }
}
