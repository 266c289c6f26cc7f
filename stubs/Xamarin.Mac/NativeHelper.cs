// Stand-in for the program's own macOS bridge (Daldevel.NativeHelper: window list, keychain identities).
// Nothing of it can be had off macOS; the members come with the parts that call them. The window list is that of
// the windows on screen in this session (AppKit.NSWindow), front first, as the bridge describes each one.
using System.Linq;
using AppKit;
using Foundation;

namespace Daldevel.NativeHelper
{
    public static class NativeHelper
    {
        public static NSArray GetWindowInfo()
        {
            NSRunningApplication application = NSRunningApplication.CurrentApplication;
            return NSArray.FromNSObjects(NSWindow.OnScreen.Select(window => (NSObject)NSDictionary.FromObjectsAndKeys(
                new NSObject[] { new NSString(application.LocalizedName), NSNumber.FromInt32(application.ProcessIdentifier), new NSString(window.Title) },
                new NSObject[] { new NSString("applicationName"), new NSString("ownerPID"), new NSString("windowName") })).ToArray());
        }
    }
}
