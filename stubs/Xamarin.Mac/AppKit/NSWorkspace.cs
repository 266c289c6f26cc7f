// Stand-in for Xamarin.Mac's AppKit.NSWorkspace: the frontmost application is this process, the only one known (see
// NSRunningApplication). A file's icon is drawn here: a folder for a folder, else a page with the file's extension.
using System.IO;
using CoreGraphics;
using Foundation;
using SkiaSharp;

namespace AppKit
{
    public class NSWorkspace : NSObject
    {
        private const int IconSize = 32;

        public static NSWorkspace SharedWorkspace { get; } = new NSWorkspace();

        public NSRunningApplication FrontmostApplication => NSRunningApplication.CurrentApplication;

        public NSImage IconForFile(string fullPath)
        {
            var info = new SKImageInfo(IconSize, IconSize, SKColorType.Rgba8888, SKAlphaType.Unpremul);
            using var bitmap = new SKBitmap(info);
            using (var canvas = new SKCanvas(bitmap))
            using (var fill = new SKPaint { IsAntialias = true })
            {
                canvas.Clear(SKColors.Transparent);
                if (Directory.Exists(fullPath))
                {
                    fill.Color = new SKColor(0x5A, 0xA9, 0xE6);
                    canvas.DrawRect(2, 6, 12, 4, fill);
                    canvas.DrawRect(2, 9, 28, 19, fill);
                }
                else
                {
                    fill.Color = SKColors.White;
                    canvas.DrawRect(6, 2, 20, 28, fill);
                    fill.Color = SKColors.Gray;
                    fill.Style = SKPaintStyle.Stroke;
                    canvas.DrawRect(6, 2, 20, 28, fill);
                    string extension = Path.GetExtension(fullPath).TrimStart('.').ToUpperInvariant();
                    if (extension.Length > 0)
                    {
                        using var font = new SKFont { Size = 7 };
                        fill.Style = SKPaintStyle.Fill;
                        fill.Color = SKColors.Black;
                        canvas.DrawText(extension.Length > 4 ? extension.Substring(0, 4) : extension, 16, 20, SKTextAlign.Center, font, fill);
                    }
                }
            }
            var image = new NSImage(new CGSize(IconSize, IconSize));
            image.AddRepresentation(new NSBitmapImageRep(IconSize, IconSize, bitmap.Bytes));
            return image;
        }
    }
}
