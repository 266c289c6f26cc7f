// Stand-in for Xamarin.Mac's WebKit.WKWebView (nothing is drawn): loads a request into a frame like WebView's.
using Foundation;

namespace WebKit
{
    public class WKWebView : NSObject
    {
        private readonly WebFrame frame = new WebFrame(null);

        public NSUrl Url => NSUrl.FromString(frame.Url);

        public void LoadRequest(NSUrlRequest request) => frame.Load(request.Url.AbsoluteString);
    }
}
