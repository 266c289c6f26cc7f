// Stand-in for Xamarin.Mac's AppKit.NSWindow (no window is drawn): the responder that has the keyboard focus. The
// windows that are ordered on screen make the window list of the session (front first), which the native helper's
// window list and the AppleScript stand-in read.
using System.Collections.Generic;
using Foundation;

namespace AppKit
{
    public class NSWindow : NSResponder
    {
        private static readonly List<NSWindow> onScreen = new List<NSWindow>();

        public NSResponder FirstResponder { get; private set; }

        public string Title { get; set; } = string.Empty;

        public bool MakeFirstResponder(NSResponder responder)
        {
            FirstResponder = responder;
            return true;
        }

        public bool IsVisible
        {
            get
            {
                lock (onScreen)
                {
                    return onScreen.Contains(this);
                }
            }
        }

        internal static NSWindow[] OnScreen
        {
            get
            {
                lock (onScreen)
                {
                    return onScreen.ToArray();
                }
            }
        }

        public void MakeKeyAndOrderFront(NSObject sender)
        {
            lock (onScreen)
            {
                onScreen.Remove(this);
                onScreen.Insert(0, this);
            }
            NSRunningApplication.CurrentApplication.Activate();
        }

        public void OrderOut(NSObject sender)
        {
            lock (onScreen)
            {
                onScreen.Remove(this);
            }
        }

        public void Close() => OrderOut(null);
    }
}
