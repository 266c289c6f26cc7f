// Stand-in for Xamarin.Mac's AppKit.NSWindow: no window is drawn.
using Foundation;

namespace AppKit
{
    public class NSWindow : NSObject
    {
    }
}
