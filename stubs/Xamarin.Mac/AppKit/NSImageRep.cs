// Stand-in for Xamarin.Mac's AppKit.NSImageRep: one representation of an image, its size in pixels.
using Foundation;

namespace AppKit
{
    public abstract class NSImageRep : NSObject
    {
        public abstract int PixelsWide { get; }

        public abstract int PixelsHigh { get; }
    }
}
