using System;
using System.IO;
using System.IO.MemoryMappedFiles;

namespace Daldevel.RemoteConnections
{
    /// <summary>
    /// A pixel buffer that two processes map by name: the process that draws creates it (and removes the name when it
    /// lets it go), the other one opens it (size 0: as large as it is). The memory is a file under /dev/shm, named after
    /// the id, that only the user can read.
    /// </summary>
    public unsafe class SharedMemoryBuffer : IMemoryBuffer
    {
        private const string Prefix = "daldevel-rdp-";

        private readonly string path;
        private readonly bool owner;
        private MemoryMappedFile file;
        private MemoryMappedViewAccessor view;
        private nint handle;

        private SharedMemoryBuffer(string id, int size, bool create)
        {
            path = Path.Combine(Directory.Exists("/dev/shm") ? "/dev/shm" : Path.GetTempPath(), Prefix + id);
            owner = create;

            if (create)
            {
                File.Delete(path);
            }

            var options = new FileStreamOptions { Mode = create ? FileMode.CreateNew : FileMode.Open, Access = FileAccess.ReadWrite, Share = FileShare.ReadWrite };
            if (create && !OperatingSystem.IsWindows())
            {
                options.UnixCreateMode = UnixFileMode.UserRead | UnixFileMode.UserWrite;
            }
            file = MemoryMappedFile.CreateFromFile(new FileStream(path, options), null, size, MemoryMappedFileAccess.ReadWrite, HandleInheritability.None, false);
            view = file.CreateViewAccessor(0, size, MemoryMappedFileAccess.ReadWrite);
            Size = size > 0 ? size : (int)new FileInfo(path).Length;
            byte* pointer = null;
            view.SafeMemoryMappedViewHandle.AcquirePointer(ref pointer);
            handle = (nint)(pointer + view.PointerOffset);
        }

        public int Size { get; }

        public bool SurfaceBacked => false;

        public nint Handle => handle;

        public object Lock { get; } = new object();

        public static IMemoryBuffer NewInstanceCreate(string id, int size)
        {
            try
            {
                return new SharedMemoryBuffer(id, size, true);
            }
            catch (IOException)
            {
                return null;
            }
        }

        public static IMemoryBuffer NewInstanceRead(string id, int size)
        {
            try
            {
                return new SharedMemoryBuffer(id, size, false);
            }
            catch (IOException)
            {
                return null;
            }
        }

        public void Dispose()
        {
            lock (Lock)
            {
                if (view == null)
                {
                    return;
                }

                view.SafeMemoryMappedViewHandle.ReleasePointer();
                view.Dispose();
                file.Dispose();
                view = null;
                file = null;
                handle = 0;

                if (owner)
                {
                    File.Delete(path);
                }
            }
        }
    }
}
