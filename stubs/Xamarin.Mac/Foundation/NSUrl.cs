// Stand-in for Xamarin.Mac's Foundation.NSUrl: file URLs, and other URLs by their text.
using System;
using System.IO;

namespace Foundation
{
    public class NSUrl : NSObject
    {
        private readonly string absoluteString;

        public string Path { get; }

        private NSUrl(string path, bool isFile)
        {
            Path = path;
        }

        public NSUrl(string urlString)
        {
            var uri = new Uri(urlString, UriKind.Absolute);
            absoluteString = uri.AbsoluteUri;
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

        public string AbsoluteString => absoluteString ?? new Uri(Path).AbsoluteUri;

        public override string ToString() => AbsoluteString;
    }
}
