// Stand-in for Xamarin.Mac's Foundation.NSArray: an ordered list of objects, each given out by its handle; the
// array's own handle finds it again (ArrayFromHandle).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Foundation
{
    public class NSArray : NSObject
    {
        internal List<NSObject> Items { get; } = new List<NSObject>();

        public nuint Count => (nuint)Items.Count;

        public override IntPtr Handle => ObjCRuntime.Runtime.GetHandle(this);

        public IntPtr ValueAt(nuint index) => ObjCRuntime.Runtime.GetHandle(Items[(int)index]);

        public static NSArray FromIntPtrs(ObjCRuntime.NativeHandle[] values)
        {
            var array = new NSArray();
            foreach (ObjCRuntime.NativeHandle value in values)
                array.Items.Add(ObjCRuntime.Runtime.GetNSObject(value));
            return array;
        }

        public static NSArray FromNSObjects(params NSObject[] items)
        {
            var array = new NSArray();
            array.Items.AddRange(items);
            return array;
        }

        public static T[] ArrayFromHandle<T>(IntPtr handle) where T : NSObject
        {
            return (ObjCRuntime.Runtime.GetNSObject(handle) as NSArray)?.Items.OfType<T>().ToArray();
        }
    }
}
