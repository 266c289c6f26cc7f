// Stand-in for Xamarin.Mac's Foundation.NSUrl: file URLs.
using System;
using System.IO;

namespace Foundation
{
    public class NSUrl : NSObject
    {
        public string Path { get; }

        private NSUrl(string path)
        {
            Path = path;
        }

        public static NSUrl CreateFileUrl(string path, bool isDir, NSUrl relativeToUrl)
        {
            var full = relativeToUrl != null ? System.IO.Path.Combine(relativeToUrl.Path, path) : System.IO.Path.GetFullPath(path);
            if (isDir && !full.EndsWith(System.IO.Path.DirectorySeparatorChar))
            {
                full += System.IO.Path.DirectorySeparatorChar;
            }
            return new NSUrl(full);
        }

        public string AbsoluteString => new Uri(Path).AbsoluteUri;

        public override string ToString() => AbsoluteString;
    }
}
