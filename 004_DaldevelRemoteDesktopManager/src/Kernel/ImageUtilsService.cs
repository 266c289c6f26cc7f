using Daldevel.Drawing;
using SkiaSharp;

namespace Daldevel.RemoteDesktopManager.Kernel
{
    public static class ImageUtilsService
    {
        public static Image ResizeImage(Image image, int width, int height)
        {
            using SKBitmap source = image.ToBitmap();
            using SKBitmap resized = source.Resize(new SKImageInfo(width, height, SKColorType.Rgba8888, SKAlphaType.Unpremul), new SKSamplingOptions(SKCubicResampler.Mitchell));
            Image result = Image.FromBitmap(resized);
            result.ImageName = image.ImageName;
            return result;
        }
    }
}
