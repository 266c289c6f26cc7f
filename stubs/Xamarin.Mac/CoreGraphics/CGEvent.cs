// Stand-in for Xamarin.Mac's CoreGraphics.CGEvent (keyboard events): no event reaches a window here. Each posted
// event goes to the session's event stream: the handlers of Posted get the events in order.
using System;

namespace CoreGraphics
{
    public enum CGEventSourceStateID
    {
        HidSystem = 1
    }

    public enum CGEventTapLocation
    {
        HID = 0
    }

    public class CGEventSource
    {
        public CGEventSource(CGEventSourceStateID stateID)
        {
        }
    }

    public class CGEvent
    {
        public CGEvent(CGEventSource source, ushort virtualKey, bool keyDown)
        {
            VirtualKey = virtualKey;
            KeyDown = keyDown;
        }

        public ushort VirtualKey { get; }

        public bool KeyDown { get; }

        public string UnicodeString { get; private set; }

        public static event Action<CGEvent> Posted;

        public void SetUnicodeString(string value)
        {
            UnicodeString = value;
        }

        public static void Post(CGEvent evt, CGEventTapLocation location)
        {
            Posted?.Invoke(evt);
        }
    }
}
