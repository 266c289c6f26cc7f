// Stand-in for Xamarin.Mac's AppKit.NSArrayController: the objects it holds, in order (no sorting nor filtering).
using System.Collections.Generic;
using Foundation;

namespace AppKit
{
    public class NSArrayController : NSObject
    {
        private readonly List<NSObject> objects = new List<NSObject>();

        public void AddObject(NSObject obj) => objects.Add(obj);

        public NSObject[] ArrangedObjects() => objects.ToArray();

        public void RemoveAt(int index) => objects.RemoveAt(index);
    }
}
