// Stand-in for Xamarin.Mac's CoreGraphics.CGRect: a rectangle by its origin and size.
using System.Runtime.InteropServices;

namespace CoreGraphics
{
    public struct CGRect
    {
        public CGRect(NFloat x, NFloat y, NFloat width, NFloat height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        public NFloat X { get; set; }

        public NFloat Y { get; set; }

        public NFloat Width { get; set; }

        public NFloat Height { get; set; }

        public NFloat GetMinX() => Width < 0 ? X + Width : X;

        public NFloat GetMaxX() => Width < 0 ? X : X + Width;

        public NFloat GetMinY() => Height < 0 ? Y + Height : Y;

        public NFloat GetMaxY() => Height < 0 ? Y : Y + Height;
    }
}
