// Stand-in for Xamarin.Mac's ObjCRuntime.NativeHandle: a native object's handle, interchangeable with IntPtr.
using System;

namespace ObjCRuntime
{
    public readonly struct NativeHandle : IEquatable<NativeHandle>
    {
        private readonly IntPtr handle;

        public NativeHandle(IntPtr handle)
        {
            this.handle = handle;
        }

        public IntPtr Handle => handle;

        public static implicit operator IntPtr(NativeHandle value) => value.handle;

        public static implicit operator NativeHandle(IntPtr value) => new NativeHandle(value);

        public bool Equals(NativeHandle other) => handle == other.handle;

        public override bool Equals(object obj) => obj is NativeHandle other && Equals(other);

        public override int GetHashCode() => handle.GetHashCode();
    }
}
