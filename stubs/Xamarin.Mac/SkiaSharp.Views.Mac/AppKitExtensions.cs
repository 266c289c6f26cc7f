// Stand-in for SkiaSharp.Views.Mac's AppKitExtensions (a macOS-only package): colour conversions between SkiaSharp's
// SKColor and AppKit's NSColor.
using AppKit;

namespace SkiaSharp.Views.Mac
{
    public static class AppKitExtensions
    {
        public static NSColor ToNSColor(this SKColor color) =>
            NSColor.FromRgba(color.Red / 255f, color.Green / 255f, color.Blue / 255f, color.Alpha / 255f);

        public static SKColor ToSKColor(this NSColor color) =>
            new SKColor(ToByte(color.RedComponent), ToByte(color.GreenComponent), ToByte(color.BlueComponent), ToByte(color.AlphaComponent));

        private static byte ToByte(System.Runtime.InteropServices.NFloat value) =>
            (byte)System.Math.Clamp((int)System.Math.Round((double)value * 255), 0, 255);
    }
}
