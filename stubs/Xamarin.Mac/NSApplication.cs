// Stand-in for Xamarin.Mac's AppKit.NSApplication: no window is drawn. Main runs the main run loop until Terminate
// is called, or until the process is asked to quit (SIGINT, SIGTERM), which also terminates the application.
using System;
using System.Runtime.InteropServices;
using Foundation;

namespace AppKit
{
    public class NSApplication : NSObject
    {
        public static NSApplication SharedApplication { get; private set; }

        public static void Init()
        {
            SharedApplication ??= new NSApplication();
        }

        public static void Main(string[] args)
        {
            Init();
            using (PosixSignalRegistration.Create(PosixSignal.SIGINT, Quit))
            using (PosixSignalRegistration.Create(PosixSignal.SIGTERM, Quit))
            {
                SharedApplication.Run();
            }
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
