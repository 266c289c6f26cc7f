// Stand-in for Xamarin.Mac's Foundation.NSArray: a list of objects. Its handle names it in this process only, so that
// ArrayFromHandle finds it again.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Foundation
{
    public class NSArray : NSObject
    {
        private static readonly Dictionary<IntPtr, WeakReference<NSArray>> handles = new Dictionary<IntPtr, WeakReference<NSArray>>();
        private static long lastHandle;

        private readonly NSObject[] items;
        private IntPtr handle;

        private NSArray(NSObject[] items)
        {
            this.items = items;
        }

        public nuint Count => (nuint)items.Length;

        public override IntPtr Handle
        {
            get
            {
                lock (handles)
                {
                    if (handle == IntPtr.Zero)
                    {
                        handle = new IntPtr(Interlocked.Increment(ref lastHandle));
                        handles[handle] = new WeakReference<NSArray>(this);
                    }
                    return handle;
                }
            }
        }

        public static NSArray FromNSObjects(params NSObject[] items)
        {
            return new NSArray(items.ToArray());
        }

        public static T[] ArrayFromHandle<T>(IntPtr handle) where T : NSObject
        {
            lock (handles)
            {
                if (handles.TryGetValue(handle, out WeakReference<NSArray> reference) && reference.TryGetTarget(out NSArray array))
                {
                    return array.items.OfType<T>().ToArray();
                }
            }
            return null;
        }

        protected override void Dispose(bool disposing)
        {
            lock (handles)
            {
                handles.Remove(handle);
            }
            base.Dispose(disposing);
        }
    }
}
