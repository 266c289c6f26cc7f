using System;
using System.Runtime.InteropServices;

namespace Daldevel.RemoteConnections
{
    /// <summary>
    /// A pixel buffer in the process's own memory.
    /// </summary>
    public unsafe class UnmanagedMemoryBuffer : IMemoryBuffer
    {
        private nint handle;

        private UnmanagedMemoryBuffer(int size)
        {
            Size = size;
            handle = Marshal.AllocHGlobal(size);
            NativeMemory.Clear((void*)handle, (nuint)size);
        }

        public int Size { get; }

        public bool SurfaceBacked => false;

        public nint Handle => handle;

        public object Lock { get; } = new object();

        public static IMemoryBuffer NewInstance(int size)
        {
            return new UnmanagedMemoryBuffer(size);
        }

        public void Dispose()
        {
            lock (Lock)
            {
                if (handle != 0)
                {
                    Marshal.FreeHGlobal(handle);
                    handle = 0;
                }
            }
        }
    }
}
