// Stand-in for Xamarin.Mac's Foundation.NSUrl: file URLs, and URLs read from a string.
using System;
using System.IO;

namespace Foundation
{
    public class NSUrl : NSObject
    {
        public string Path { get; }

        private NSUrl(string path, bool isFile)
        {
            Path = path;
        }

        public NSUrl(string urlString)
        {
            var uri = new Uri(urlString, UriKind.Absolute);
            text = uri.AbsoluteUri;
            Path = uri.IsFile ? uri.LocalPath : uri.AbsolutePath;
        }

        public static NSUrl CreateFileUrl(string path, bool isDir, NSUrl relativeToUrl)
        {
            var full = relativeToUrl != null ? System.IO.Path.Combine(relativeToUrl.Path, path) : System.IO.Path.GetFullPath(path);
            if (isDir && !full.EndsWith(System.IO.Path.DirectorySeparatorChar))
            {
                full += System.IO.Path.DirectorySeparatorChar;
            }
            return new NSUrl(full, true);
        }

        private string text;

        /// <summary>
        /// Null for a string that is no URL (a space, a bad escape); a string without a scheme is a relative URL.
        /// </summary>
        public static NSUrl FromString(string url)
        {
            if (url == null || url.Contains(' ') || !Uri.TryCreate(url, UriKind.RelativeOrAbsolute, out Uri uri))
                return null;
            return new NSUrl(uri.IsAbsoluteUri ? uri.AbsolutePath : url, false) { text = url };
        }

        public string Scheme => text == null ? Uri.UriSchemeFile : Uri.TryCreate(text, UriKind.Absolute, out Uri uri) ? uri.Scheme : null;

        public string AbsoluteString => text ?? new Uri(Path).AbsoluteUri;

        public override string ToString() => AbsoluteString;
    }
}
