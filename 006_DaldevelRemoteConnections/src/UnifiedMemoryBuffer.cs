using System;
using System.Threading;

namespace Daldevel.RemoteConnections
{
    /// <summary>
    /// A pixel surface that the display reads and another process can look up by its id. The region updates are copied
    /// into it from the buffer that the RDP engine draws in. Here the surface is shared memory named after the id.
    /// </summary>
    public unsafe class UnifiedMemoryBuffer : IMemoryBuffer
    {
        private static int lastId = Environment.ProcessId << 8;

        private readonly IMemoryBuffer memory;

        private UnifiedMemoryBuffer(uint surfaceId, IMemoryBuffer memory)
        {
            SurfaceId = surfaceId;
            this.memory = memory;
        }

        public uint SurfaceId { get; }

        public int Size => memory.Size;

        public bool SurfaceBacked => true;

        public nint Handle => memory.Handle;

        public object Lock => memory.Lock;

        public static UnifiedMemoryBuffer Create(int width, int height, int bytesPerPixel, bool global)
        {
            var surfaceId = (uint)Interlocked.Increment(ref lastId);
            var size = width * height * bytesPerPixel;
            var memory = global ? SharedMemoryBuffer.NewInstanceCreate(SurfaceName(surfaceId), size) : UnmanagedMemoryBuffer.NewInstance(size);
            return memory == null ? null : new UnifiedMemoryBuffer(surfaceId, memory);
        }

        public static UnifiedMemoryBuffer Lookup(uint surfaceId)
        {
            var memory = SharedMemoryBuffer.NewInstanceRead(SurfaceName(surfaceId), 0);
            return memory == null ? null : new UnifiedMemoryBuffer(surfaceId, memory);
        }

        /// <summary>
        /// Copies a region of a frame of totalWidth x totalHeight pixels at source into the surface.
        /// </summary>
        public void CopyRegionTo(nint source, int x, int y, int width, int height, int totalWidth, int totalHeight, int bytesPerPixel)
        {
            lock (Lock)
            {
                if (memory.Handle == 0 || x < 0 || y < 0 || x + width > totalWidth || y + height > totalHeight
                    || (long)totalWidth * totalHeight * bytesPerPixel > Size)
                {
                    return;
                }

                var stride = totalWidth * bytesPerPixel;
                for (int row = y; row < y + height; row++)
                {
                    var offset = row * stride + x * bytesPerPixel;
                    Buffer.MemoryCopy((void*)(source + offset), (void*)(memory.Handle + offset), Size - offset, width * bytesPerPixel);
                }
            }
        }

        public void Dispose()
        {
            memory.Dispose();
        }

        private static string SurfaceName(uint surfaceId) => $"surface-{surfaceId}";
    }
}
