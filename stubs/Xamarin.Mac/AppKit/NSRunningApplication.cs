// Stand-in for Xamarin.Mac's AppKit.NSRunningApplication: only this process is known as an application (by its
// bundle identifier, see NSBundle); hiding it marks it hidden and active when it is activated again.
using System;
using Foundation;

namespace AppKit
{
    public class NSRunningApplication : NSObject
    {
        private NSRunningApplication()
        {
        }

        public static NSRunningApplication CurrentApplication { get; } = new NSRunningApplication();

        public int ProcessIdentifier => Environment.ProcessId;

        public string LocalizedName => System.Diagnostics.Process.GetCurrentProcess().ProcessName;

        public string BundleIdentifier => NSBundle.MainBundle.BundleIdentifier;

        public bool Hidden { get; private set; }

        public static NSRunningApplication[] GetRunningApplications(string bundleIdentifier)
        {
            return bundleIdentifier == CurrentApplication.BundleIdentifier ? new[] { CurrentApplication } : Array.Empty<NSRunningApplication>();
        }

        public bool Hide()
        {
            Hidden = true;
            return true;
        }

        internal void Activate()
        {
            Hidden = false;
        }
    }
}
