/*
 * Exposes a pointer and a length for image bytes, which may sit in a pinned managed array or in
 * native memory. Dispose frees native memory the buffer owns with the C library free, unpins a
 * pinned array, and zeroes the pointer and the length.
 */
using System;
using System.Runtime.InteropServices;

namespace Daldevel.Rdp.Native;

public class ImageBuffer : IDisposable
{
    [DllImport("libc", EntryPoint = "free", CallingConvention = CallingConvention.Cdecl)]
    private static extern void free(IntPtr ptr);

    public IntPtr Handle { get; private set; }

    public nuint Length { get; private set; }

    public bool Valid => Handle != IntPtr.Zero && Length > 0;

    private readonly bool owner;

    public ImageBuffer(byte[] data)
    {
        // Pinning keeps the array's address fixed so Handle stays valid until Dispose frees the
        // pin. The array is not owned and is never passed to free.
        gcHandle = GCHandle.Alloc(data, GCHandleType.Pinned);

        Handle = gcHandle.AddrOfPinnedObject();
        Length = (uint)data.Length;
        this.owner = false;
    }

    /// <summary>
    /// Buffers created through this public constructor never own their memory, so Dispose leaves
    /// that memory alone.
    /// </summary>
    public ImageBuffer(IntPtr handle, nuint length) : this(handle, length, false)
    {
    }

    internal ImageBuffer(IntPtr handle, nuint length, bool owner)
    {
        Handle = handle;
        Length = length;
        this.owner = owner;
    }

    private GCHandle gcHandle;

    /// <summary>
    /// The cast to int limits a span to int.MaxValue bytes. A zero pointer or zero length gives an
    /// empty span.
    /// </summary>
    public unsafe Span<byte> AsSpan() => Handle == IntPtr.Zero || Length == 0 ? Span<byte>.Empty : new Span<byte>((void*)Handle, (int)Length);

    /// <summary>
    /// After the first call, Handle is zero, so a second call skips free.
    /// </summary>
    public void Dispose()
    {
        if (owner && Handle != IntPtr.Zero)
        {
            free(Handle);
        }

        if (gcHandle.IsAllocated)
        {
            gcHandle.Free();
        }

        Handle = IntPtr.Zero;
        Length = 0;
    }
}
