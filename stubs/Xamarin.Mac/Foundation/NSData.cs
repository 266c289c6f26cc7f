// Stand-in for Xamarin.Mac's Foundation.NSData: bytes in native memory, copied or borrowed.
using System;
using System.Runtime.InteropServices;

namespace Foundation
{
    public class NSData : NSObject
    {
        private bool owner;

        public IntPtr Bytes { get; private set; }

        public nuint Length { get; private set; }

        private NSData(IntPtr bytes, nuint length, bool owner)
        {
            Bytes = bytes;
            Length = length;
            this.owner = owner;
        }

        public static NSData FromBytes(IntPtr bytes, nuint size)
        {
            var copy = Marshal.AllocHGlobal((int)Math.Max(size, 1));
            unsafe
            {
                Buffer.MemoryCopy((void*)bytes, (void*)copy, (long)size, (long)size);
            }
            return new NSData(copy, size, true);
        }

        public static NSData FromBytesNoCopy(IntPtr bytes, nuint size, bool owner) => new NSData(bytes, size, owner);

        public static NSData FromArray(byte[] bytes)
        {
            var copy = Marshal.AllocHGlobal(Math.Max(bytes.Length, 1));
            Marshal.Copy(bytes, 0, copy, bytes.Length);
            return new NSData(copy, (nuint)bytes.Length, true);
        }

        public static NSData FromString(string value) => FromArray(System.Text.Encoding.UTF8.GetBytes(value ?? string.Empty));

        public System.IO.Stream AsStream() => new System.IO.MemoryStream(ToArray(), false);

        public byte[] ToArray()
        {
            var bytes = new byte[(int)Length];
            if (Length > 0)
            {
                Marshal.Copy(Bytes, bytes, 0, bytes.Length);
            }
            return bytes;
        }

        protected override void Dispose(bool disposing)
        {
            if (owner && Bytes != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(Bytes);
            }

            Bytes = IntPtr.Zero;
            Length = 0;
            owner = false;
            base.Dispose(disposing);
        }
    }
}
