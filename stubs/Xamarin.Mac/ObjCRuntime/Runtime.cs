// Stand-in for Xamarin.Mac's ObjCRuntime.Runtime: with no Objective-C runtime, a handle is a number this stand-in
// hands out for an object (NSObject.Handle's place where the framework returns raw handles), kept until the process ends.
using System;
using System.Collections.Generic;
using Foundation;

namespace ObjCRuntime
{
    public static class Runtime
    {
        private static readonly Dictionary<IntPtr, NSObject> objects = new Dictionary<IntPtr, NSObject>();
        private static readonly Dictionary<NSObject, IntPtr> handles = new Dictionary<NSObject, IntPtr>(ReferenceEqualityComparer.Instance);
        private static long lastHandle;

        internal static IntPtr GetHandle(NSObject obj)
        {
            if (obj == null)
                return IntPtr.Zero;
            lock (objects)
            {
                if (!handles.TryGetValue(obj, out IntPtr handle))
                {
                    handle = new IntPtr(++lastHandle);
                    handles[obj] = handle;
                    objects[handle] = obj;
                }
                return handle;
            }
        }

        public static NSObject GetNSObject(IntPtr handle)
        {
            lock (objects)
            {
                return objects.TryGetValue(handle, out NSObject obj) ? obj : null;
            }
        }
    }
}
