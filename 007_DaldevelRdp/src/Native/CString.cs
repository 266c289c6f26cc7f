using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Daldevel.Rdp.Native
{
    /// <summary>
    /// A zero-terminated UTF-8 copy of a string in native memory, freed on Dispose.
    /// </summary>
    public class CString : IDisposable
    {
        public IntPtr Handle { get; private set; }

        /// <summary>
        /// Byte count without the terminating zero.
        /// </summary>
        public int Length { get; }

        public CString(string value)
        {
            if (value == null)
            {
                return;
            }

            var bytes = Encoding.UTF8.GetBytes(value);
            Handle = Marshal.AllocHGlobal(bytes.Length + 1);
            Marshal.Copy(bytes, 0, Handle, bytes.Length);
            Marshal.WriteByte(Handle, bytes.Length, 0);
            Length = bytes.Length;
        }

        public static implicit operator CString(string value) => new CString(value);

        public static implicit operator IntPtr(CString value) => value?.Handle ?? IntPtr.Zero;

        public void Dispose()
        {
            if (Handle != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(Handle);
                Handle = IntPtr.Zero;
            }
        }
    }

    public static class CStringExtensions
    {
        /// <summary>
        /// Reads UTF-8 text up to the first zero, or exactly <paramref name="length"/> bytes when it is above 0.
        /// </summary>
        public static string FromCString(this IntPtr ptr, int length = 0)
        {
            if (ptr == IntPtr.Zero)
            {
                return null;
            }

            return length > 0 ? Marshal.PtrToStringUTF8(ptr, length) : Marshal.PtrToStringUTF8(ptr);
        }

        public static string TrimFromZero(this string value)
        {
            if (value == null)
            {
                return null;
            }

            int zero = value.IndexOf('\0');
            return zero < 0 ? value : value.Substring(0, zero);
        }

        /// <summary>
        /// Copies count bytes to a buffer of dstSize bytes; what does not fit is cut and the buffer ends in a zero.
        /// </summary>
        public static unsafe void CopyTo(this IntPtr src, IntPtr dst, int dstSize, int count)
        {
            if (dst == IntPtr.Zero || dstSize <= 0)
            {
                return;
            }

            if (src == IntPtr.Zero)
            {
                Marshal.WriteByte(dst, 0);
                return;
            }

            int n = Math.Min(count, dstSize);
            Buffer.MemoryCopy((void*)src, (void*)dst, dstSize, n);

            if (n < count)
            {
                Marshal.WriteByte(dst, dstSize - 1, 0);
            }
        }

        /// <summary>
        /// Copies a zero-terminated native string into memory from AllocHGlobal.
        /// </summary>
        public static unsafe IntPtr Strdup(this IntPtr src)
        {
            if (src == IntPtr.Zero)
            {
                return IntPtr.Zero;
            }

            int length = 0;
            while (((byte*)src)[length] != 0)
            {
                length++;
            }

            var copy = Marshal.AllocHGlobal(length + 1);
            Buffer.MemoryCopy((void*)src, (void*)copy, length + 1, length + 1);
            return copy;
        }

        /// <summary>
        /// Like C atoi: skips leading white space and reads an optionally signed number, 0 when there is none.
        /// </summary>
        public static int Atoi(this string value)
        {
            if (value == null)
            {
                return 0;
            }

            int i = 0;
            while (i < value.Length && char.IsWhiteSpace(value[i]))
            {
                i++;
            }

            int sign = 1;
            if (i < value.Length && (value[i] == '-' || value[i] == '+'))
            {
                sign = value[i] == '-' ? -1 : 1;
                i++;
            }

            long result = 0;
            while (i < value.Length && value[i] >= '0' && value[i] <= '9' && result <= int.MaxValue)
            {
                result = result * 10 + (value[i] - '0');
                i++;
            }

            return (int)Math.Clamp(sign * result, int.MinValue, int.MaxValue);
        }
    }
}
