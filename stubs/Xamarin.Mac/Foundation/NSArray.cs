// Stand-in for Xamarin.Mac's Foundation.NSArray: an ordered list of objects, each given out by its handle.
using System;
using System.Collections.Generic;

namespace Foundation
{
    public class NSArray : NSObject
    {
        internal List<NSObject> Items { get; } = new List<NSObject>();

        public nuint Count => (nuint)Items.Count;

        public IntPtr ValueAt(nuint index) => ObjCRuntime.Runtime.GetHandle(Items[(int)index]);

        public static NSArray FromIntPtrs(ObjCRuntime.NativeHandle[] values)
        {
            var array = new NSArray();
            foreach (ObjCRuntime.NativeHandle value in values)
                array.Items.Add(ObjCRuntime.Runtime.GetNSObject(value));
            return array;
        }
    }
}
