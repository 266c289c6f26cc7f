using System.IO;
using System.Text;
using AppKit;
using CoreGraphics;
using Daldevel.Drawing;
using SkiaSharp;

namespace Daldevel.RemoteDesktopManager.UI.Managers
{
    public static class ImageHelper
    {
        /// <summary>
        /// The colour controls of an image: saturation (1: unchanged, 0: grey), brightness (added, -1..1) and contrast (1: unchanged).
        /// </summary>
        public static Image ChangeColorControls(Image image, float saturation = 1.0f, float brightness = 0.0f, float contrast = 1.0f)
        {
            if (image is null)
            {
                return null;
            }
            const float r = 0.2126f, g = 0.7152f, b = 0.0722f;
            float s = saturation, c = contrast, t = (1 - c) / 2 + brightness;
            float[] matrix =
            {
                c * (r + (1 - r) * s), c * (g - g * s), c * (b - b * s), 0, t,
                c * (r - r * s), c * (g + (1 - g) * s), c * (b - b * s), 0, t,
                c * (r - r * s), c * (g - g * s), c * (b + (1 - b) * s), 0, t,
                0, 0, 0, 1, 0
            };
            using SKBitmap source = image.ToBitmap();
            using var result = new SKBitmap(source.Info);
            using (var canvas = new SKCanvas(result))
            using (var paint = new SKPaint { ColorFilter = SKColorFilter.CreateColorMatrix(matrix) })
            {
                canvas.Clear(SKColors.Transparent);
                canvas.DrawBitmap(source, 0, 0, paint);
            }
            Image changed = Image.FromBitmap(result);
            changed.ImageName = image.ImageName;
            return changed;
        }

        /// <summary>
        /// The image scaled to the width given, its height in proportion.
        /// </summary>
        public static NSImage CreateFileThumbnail(NSImage image, int width)
        {
            if (image is null || image.Size.Width <= 0)
            {
                return null;
            }
            int height = (int)System.Math.Max(1, System.Math.Round(image.Size.Height * width / image.Size.Width));
            return image.ResizeImage(width, height);
        }

        public static NSImage ResizeImage(this NSImage image, int width, int height)
        {
            return (NSImage)Kernel.ImageUtilsService.ResizeImage(image, width, height);
        }

        /// <summary>
        /// Draws an SVG document at the size given.
        /// </summary>
        public static NSImage CreateImageFromSVGContent(string svgContent, string name, CGSize size)
        {
            var svg = new Svg.Skia.SKSvg();
            using var stream = new MemoryStream(Encoding.UTF8.GetBytes(svgContent));
            SKPicture picture = svg.Load(stream);
            if (picture is null)
            {
                return null;
            }
            using var bitmap = new SKBitmap(new SKImageInfo((int)size.Width, (int)size.Height, SKColorType.Rgba8888, SKAlphaType.Unpremul));
            using (var canvas = new SKCanvas(bitmap))
            {
                canvas.Clear(SKColors.Transparent);
                SKRect bounds = picture.CullRect;
                if (bounds.Width > 0 && bounds.Height > 0)
                {
                    canvas.Scale((float)size.Width / bounds.Width, (float)size.Height / bounds.Height);
                }
                canvas.DrawPicture(picture);
            }
            Image image = Image.FromBitmap(bitmap);
            image.ImageName = name;
            return (NSImage)image;
        }
    }
}
