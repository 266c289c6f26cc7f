// Stand-in for Xamarin.Mac's Foundation.NSObject (macOS can't be had here): a disposable base object that can
// queue work on the main run loop.
using System;

namespace Foundation
{
    public class NSObject : IDisposable
    {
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
