// Stand-in for Xamarin.Mac's Foundation.NSRange: a location and a length.
namespace Foundation
{
    public struct NSRange
    {
        public nint Location;

        public nint Length;

        public NSRange(nint location, nint length)
        {
            Location = location;
            Length = length;
        }
    }
}
