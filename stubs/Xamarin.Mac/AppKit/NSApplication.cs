// Stand-in for Xamarin.Mac's AppKit.NSApplication: no window is drawn. Main runs the main run loop until Terminate
// is called; Init makes the calling thread's SynchronizationContext post to the main run loop, and from then on a
// request to quit the process (SIGINT, SIGTERM) terminates the application.
using System;
using System.Runtime.InteropServices;
using System.Threading;
using Foundation;

namespace AppKit
{
    public class NSApplication : NSObject
    {
        private static PosixSignalRegistration interrupt;
        private static PosixSignalRegistration terminate;

        public static NSApplication SharedApplication { get; private set; }

        public static void Init()
        {
            if (SharedApplication == null)
            {
                SharedApplication = new NSApplication();
                SynchronizationContext.SetSynchronizationContext(NSRunLoop.Main.SynchronizationContext);
                interrupt = PosixSignalRegistration.Create(PosixSignal.SIGINT, Quit);
                terminate = PosixSignalRegistration.Create(PosixSignal.SIGTERM, Quit);
            }
        }

        public static void Main(string[] args)
        {
            Init();
            SharedApplication.Run();
        }

        private static void Quit(PosixSignalContext context)
        {
            context.Cancel = true;
            SharedApplication.Terminate(null);
        }

        public void Run()
        {
            NSRunLoop.Main.Run();
        }

        public void Terminate(NSObject sender)
        {
            NSRunLoop.Main.Stop();
        }
    }
}
