// Stand-in for Xamarin.Mac's Foundation.NSUserNotification: the content of a user notification.
using AppKit;

namespace Foundation
{
    public class NSUserNotification : NSObject
    {
        public string Title { get; set; }

        public string InformativeText { get; set; }

        public bool HasActionButton { get; set; }

        public string ActionButtonTitle { get; set; }

        public NSImage ContentImage { get; set; }

        public NSDictionary UserInfo { get; set; }
    }
}
