// Stand-in for Xamarin.Mac's Foundation.NSThread: whether the calling thread runs the main run loop.
using System.Threading;

namespace Foundation
{
    public class NSThread : NSObject
    {
        private readonly Thread thread;

        private NSThread(Thread thread)
        {
            this.thread = thread;
        }

        public static NSThread Current => new NSThread(Thread.CurrentThread);

        public bool IsMainThread => thread == NSRunLoop.MainThread;

        public static bool IsMain => Thread.CurrentThread == NSRunLoop.MainThread;
    }
}
