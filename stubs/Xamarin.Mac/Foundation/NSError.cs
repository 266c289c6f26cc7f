// Stand-in for Xamarin.Mac's Foundation.NSError: an error with its description.
namespace Foundation
{
    public class NSError : NSObject
    {
        public string LocalizedDescription { get; }

        public nint Code { get; }

        public string LocalizedFailureReason { get; }

        public NSError(string description)
        {
            LocalizedDescription = description;
        }

        public NSError(nint code, string description, string failureReason = null)
        {
            Code = code;
            LocalizedDescription = description;
            LocalizedFailureReason = failureReason;
        }

        public override string ToString() => LocalizedDescription;
    }
}
