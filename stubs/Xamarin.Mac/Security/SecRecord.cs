// Stand-in for Xamarin.Mac's Security.SecRecord: a keychain item's class and attributes, as a query or as new values.
using Foundation;

namespace Security
{
    public class SecRecord : NSObject
    {
        public SecRecord(SecKind kind)
        {
            Kind = kind;
        }

        public SecKind Kind { get; }

        public string Service { get; set; }

        public string Account { get; set; }

        public NSData ValueData { get; set; }
    }
}
