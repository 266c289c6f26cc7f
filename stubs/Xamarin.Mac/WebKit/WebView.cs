// Stand-in for Xamarin.Mac's WebKit.WebView (nothing is drawn): its main frame, which loads the address given. There
// is no script engine: a script's result is an empty string, as the framework's is for a script that fails.
namespace WebKit
{
    public class WebView : Foundation.NSObject
    {
        public WebFrame MainFrame { get; } = new WebFrame(null);

        public string MainFrameUrl
        {
            get => MainFrame.Url;
            set => MainFrame.Load(value);
        }

        public string StringByEvaluatingJavaScriptFromString(string script) => string.Empty;
    }
}
