// Stand-in for Xamarin.Mac's AppKit.NSColor: a colour by its red, green, blue and alpha components (0 to 1).
using System.Runtime.InteropServices;
using Foundation;

namespace AppKit
{
    public class NSColor : NSObject
    {
        private NSColor(NFloat red, NFloat green, NFloat blue, NFloat alpha)
        {
            RedComponent = red;
            GreenComponent = green;
            BlueComponent = blue;
            AlphaComponent = alpha;
        }

        public static NSColor White => new NSColor(1, 1, 1, 1);

        public static NSColor Black => new NSColor(0, 0, 0, 1);

        public NFloat RedComponent { get; }

        public NFloat GreenComponent { get; }

        public NFloat BlueComponent { get; }

        public NFloat AlphaComponent { get; }

        public static NSColor FromRgba(NFloat red, NFloat green, NFloat blue, NFloat alpha) => new NSColor(red, green, blue, alpha);
    }
}
