// Stand-in for Xamarin.Mac's Foundation.NSMutableArray: an NSArray that grows.
namespace Foundation
{
    public class NSMutableArray : NSArray
    {
        public void Add(NSObject obj) => Items.Add(obj);
    }
}
