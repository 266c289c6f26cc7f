// Stand-in for Xamarin.Mac's AppKit.NSPasteboardItemDataProvider: renders an item's data for a type on demand.
using Foundation;

namespace AppKit
{
    public abstract class NSPasteboardItemDataProvider : NSObject
    {
        public abstract void FinishedWithDataProvider(NSPasteboard pasteboard);

        public abstract void ProvideDataForType(NSPasteboard pasteboard, NSPasteboardItem item, string type);
    }
}
