using System;
using System.IO;
using AppKit;
using SkiaSharp;

namespace Daldevel.Drawing
{
    /// <summary>
    /// A bitmap image, kept as PNG bytes (none for a blank placeholder of a given size), and its conversions from and to NSImage.
    /// </summary>
    public class Image
    {
        private readonly byte[] png;

        public Image(int width, int height)
        {
            Width = width;
            Height = height;
        }

        private Image(byte[] png, int width, int height)
        {
            this.png = png;
            Width = width;
            Height = height;
        }

        public int Width { get; }

        public int Height { get; }

        public string ImageName { get; set; }

        /// <summary>
        /// The image's pixels (transparent ones for a placeholder).
        /// </summary>
        public SKBitmap ToBitmap()
        {
            return png is null ? new SKBitmap(new SKImageInfo(Width, Height, SKColorType.Rgba8888, SKAlphaType.Unpremul)) : SKBitmap.Decode(png);
        }

        public static Image FromBitmap(SKBitmap bitmap)
        {
            using SKData data = bitmap.Encode(SKEncodedImageFormat.Png, 100);
            return new Image(data.ToArray(), bitmap.Width, bitmap.Height);
        }

        /// <summary>
        /// Reads an image in any format that SkiaSharp decodes; throws ArgumentException when the bytes are no image.
        /// </summary>
        public static Image FromStream(Stream stream)
        {
            using var buffer = new MemoryStream();
            stream.CopyTo(buffer);
            using SKBitmap bitmap = SKBitmap.Decode(buffer.ToArray()) ?? throw new ArgumentException("Parameter is not valid.", nameof(stream));
            return FromBitmap(bitmap);
        }

        public Image Copy()
        {
            return new Image(png, Width, Height) { ImageName = ImageName };
        }

        /// <summary>
        /// The image as PNG bytes.
        /// </summary>
        public byte[] ToByteArray()
        {
            if (png != null)
            {
                return (byte[])png.Clone();
            }
            using SKBitmap bitmap = ToBitmap();
            using SKData data = bitmap.Encode(SKEncodedImageFormat.Png, 100);
            return data.ToArray();
        }

        public static implicit operator Image(NSImage image)
        {
            if (image is null)
            {
                return null;
            }
            using var tiff = image.AsTiff();
            if (tiff is null)
            {
                return new Image((int)image.Size.Width, (int)image.Size.Height);
            }
            using var png = new NSBitmapImageRep(tiff).RepresentationUsingTypeProperties(NSBitmapImageFileType.Png, new Foundation.NSDictionary());
            return new Image(png.ToArray(), (int)image.Size.Width, (int)image.Size.Height);
        }

        public static explicit operator NSImage(Image image)
        {
            if (image is null)
            {
                return null;
            }
            using var stream = new MemoryStream(image.ToByteArray());
            return NSImage.FromStream(stream);
        }
    }
}
