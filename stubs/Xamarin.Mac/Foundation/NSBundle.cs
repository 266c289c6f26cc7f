// Stand-in for Xamarin.Mac's Foundation.NSBundle: the main bundle is the program that runs, identified by the name
// of its entry assembly.
using System.Reflection;

namespace Foundation
{
    public class NSBundle : NSObject
    {
        public static NSBundle MainBundle { get; } = new NSBundle();

        public string BundleIdentifier => "com.daldevel." + (Assembly.GetEntryAssembly()?.GetName().Name ?? "application").ToLowerInvariant();
    }
}
