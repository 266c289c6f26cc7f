// Stand-in for Xamarin.Mac's Foundation.NSValue: a boxed range.
namespace Foundation
{
    public class NSValue : NSObject
    {
        public NSRange RangeValue { get; }
    }
}
