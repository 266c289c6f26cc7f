// Stand-in for Xamarin.Mac's Foundation.NSUrlRequest: the URL to load.
namespace Foundation
{
    public class NSUrlRequest : NSObject
    {
        private NSUrlRequest(NSUrl url)
        {
            Url = url;
        }

        public static NSUrlRequest FromUrl(NSUrl url) => new NSUrlRequest(url);

        public NSUrl Url { get; }
    }
}
