// Stand-in for Xamarin.Mac's CoreGraphics.CGPoint: a point.
using System.Runtime.InteropServices;

namespace CoreGraphics
{
    public struct CGPoint
    {
        public CGPoint(NFloat x, NFloat y)
        {
            X = x;
            Y = y;
        }

        public NFloat X { get; set; }

        public NFloat Y { get; set; }
    }
}
