// Stand-in for Xamarin.Mac's CoreGraphics.CGSize: a width and a height.
namespace CoreGraphics
{
    public struct CGSize
    {
        public CGSize(double width, double height)
        {
            Width = width;
            Height = height;
        }

        public double Width { get; set; }

        public double Height { get; set; }
    }
}
