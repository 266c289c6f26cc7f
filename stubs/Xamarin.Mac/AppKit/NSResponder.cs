// Stand-in for Xamarin.Mac's AppKit.NSResponder: the base of what can take the keyboard focus.
using Foundation;

namespace AppKit
{
    public class NSResponder : NSObject
    {
    }
}
