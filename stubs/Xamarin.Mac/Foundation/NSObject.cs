// Stand-in for Xamarin.Mac's Foundation.NSObject (macOS can't be had here): the base of the framework objects, with
// no Objective-C runtime behind it. Actions for the main thread go to the main run loop (NSRunLoop.Main).
using System;

namespace Foundation
{
    public class NSObject : IDisposable
    {
        public virtual IntPtr Handle => IntPtr.Zero;

        public void InvokeOnMainThread(Action action) => NSRunLoop.Main.Invoke(action, wait: true);

        public void BeginInvokeOnMainThread(Action action) => NSRunLoop.Main.Invoke(action, wait: false);

        protected virtual void Dispose(bool disposing)
        {
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
