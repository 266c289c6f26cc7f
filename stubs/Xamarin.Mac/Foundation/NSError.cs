// Stand-in for Xamarin.Mac's Foundation.NSError: an error with its description.
namespace Foundation
{
    public class NSError : NSObject
    {
        public string LocalizedDescription { get; }

        public NSError(string description)
        {
            LocalizedDescription = description;
        }

        public override string ToString() => LocalizedDescription;
    }
}
