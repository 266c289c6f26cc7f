// Stand-in for Xamarin.Mac's WebKit.WebFrame: a frame that loads a page over HTTP (following redirections, keeping
// cookies), parses it with AngleSharp and loads the pages of its iframes and frames as child frames. Scripts are not
// run. A page that can't be had leaves the frame with no document.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using AngleSharp;
using AngleSharp.Html.Dom;
using AngleSharp.Io;

namespace WebKit
{
    public class WebFrame : Foundation.NSObject
    {
        private const int MaximumDepth = 8;

        private static readonly HttpClient client = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer() });

        internal WebFrame(WebFrame parentFrame)
        {
            ParentFrame = parentFrame;
        }

        public override IntPtr Handle => ObjCRuntime.Runtime.GetHandle(this);

        public DomDocument DomDocument { get; private set; }

        public WebFrame[] ChildFrames { get; private set; } = Array.Empty<WebFrame>();

        public WebFrame ParentFrame { get; }

        /// <summary>
        /// The address of the page shown, after redirections.
        /// </summary>
        internal string Url { get; private set; }

        internal void Load(string url)
        {
            Load(new HttpRequestMessage(System.Net.Http.HttpMethod.Get, url));
        }

        internal void Submit(IHtmlFormElement form, IHtmlElement submitter)
        {
            DocumentRequest submission = form.GetSubmission(submitter);
            var request = new HttpRequestMessage(submission.Method == AngleSharp.Io.HttpMethod.Post ? System.Net.Http.HttpMethod.Post : System.Net.Http.HttpMethod.Get, submission.Target.Href);
            if (submission.Method == AngleSharp.Io.HttpMethod.Post)
            {
                request.Content = new StreamContent(submission.Body ?? Stream.Null);
                request.Content.Headers.ContentType = MediaTypeHeaderValue.Parse(submission.MimeType);
            }
            Load(request);
        }

        private void Load(HttpRequestMessage request)
        {
            Url = request.RequestUri.ToString();
            DomDocument = null;
            ChildFrames = Array.Empty<WebFrame>();
            string html;
            int status;
            try
            {
                using (HttpResponseMessage response = client.Send(request))
                {
                    Url = response.RequestMessage.RequestUri.ToString();
                    status = (int)response.StatusCode;
                    html = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                }
            }
            catch (HttpRequestException)
            {
                return;
            }

            var context = BrowsingContext.New(Configuration.Default);
            var document = context.OpenAsync(response => response.Content(html).Address(Url).Status(status)).GetAwaiter().GetResult();
            DomDocument = new DomDocument(document, this);

            int depth = 0;
            for (WebFrame frame = ParentFrame; frame != null; frame = frame.ParentFrame)
                depth++;
            if (depth >= MaximumDepth)
                return;

            ChildFrames = document.QuerySelectorAll("iframe[src], frame[src]").Select(element =>
            {
                var child = new WebFrame(this);
                child.Load(new Uri(new Uri(Url), element.GetAttribute("src")).ToString());
                return child;
            }).ToArray();
        }
    }
}
