/*
 * Describes a pixel buffer through its byte size, its native handle and whether an IOSurface backs
 * it, plus a lock object and an explicit release.
 */
namespace Daldevel.RemoteConnections
{
    /// <summary>
    /// Interface for buffers that hold pixel data and keep it alive during rendering.
    /// </summary>
    public interface IMemoryBuffer
    {
        /// <summary>
        /// Size in bytes. Works for any platform.
        /// </summary>
        int Size { get; }

        /// <summary>
        /// Is this backed by an IOSurface? Always false on non-Apple platforms.
        /// </summary>
        bool SurfaceBacked { get; }

        /// <summary>
        /// Handle to the buffer. For IOSurface this is the raw pointer value,
        /// for raw memory it's the allocated pointer.
        /// </summary>
        nint Handle { get; }

        /// <summary>
        /// Typed as object, so the C# lock statement can take it directly.
        /// </summary>
        object Lock { get; }

        void Dispose();
    }
}
