// Stand-in for Xamarin.Mac's AppKit.NSImage: an image made of bitmap representations (NSBitmapImageRep), read from
// a file or a stream in any format that SkiaSharp decodes; nothing is drawn on a screen.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CoreGraphics;
using Foundation;

namespace AppKit
{
    public class NSImage : NSObject
    {
        private readonly List<NSImageRep> representations = new List<NSImageRep>();

        public NSImage(CGSize size)
        {
            Size = size;
        }

        public NSImage(string fileName)
        {
            try
            {
                using NSData data = NSData.FromArray(File.ReadAllBytes(fileName));
                AddRepresentation(new NSBitmapImageRep(data));
            }
            catch (System.Exception ex) when (ex is IOException || ex is System.ArgumentException || ex is System.NotSupportedException || ex is System.UnauthorizedAccessException)
            {
            }
        }

        public CGSize Size { get; set; }

        public static NSImage FromStream(Stream stream)
        {
            using var buffer = new MemoryStream();
            stream.CopyTo(buffer);
            try
            {
                using NSData data = NSData.FromArray(buffer.ToArray());
                var image = new NSImage(default(CGSize));
                image.AddRepresentation(new NSBitmapImageRep(data));
                return image;
            }
            catch (System.Exception ex) when (ex is System.ArgumentException || ex is System.NotSupportedException || ex is System.IndexOutOfRangeException)
            {
                return null;
            }
        }

        public void AddRepresentation(NSImageRep imageRep)
        {
            if (representations.Count == 0 && Size.Width == 0 && Size.Height == 0)
            {
                Size = new CGSize(imageRep.PixelsWide, imageRep.PixelsHigh);
            }
            representations.Add(imageRep);
        }

        public NSImageRep[] Representations()
        {
            return representations.ToArray();
        }

        public NSData AsTiff()
        {
            return representations.OfType<NSBitmapImageRep>().FirstOrDefault()?.TiffRepresentation;
        }
    }
}
