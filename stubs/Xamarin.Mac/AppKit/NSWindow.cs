// Stand-in for Xamarin.Mac's AppKit.NSWindow (no window is drawn): the responder that has the keyboard focus.
namespace AppKit
{
    public class NSWindow : NSResponder
    {
        public NSResponder FirstResponder { get; private set; }

        public bool MakeFirstResponder(NSResponder responder)
        {
            FirstResponder = responder;
            return true;
        }
    }
}
