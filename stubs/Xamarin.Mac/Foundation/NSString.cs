// Stand-in for Xamarin.Mac's Foundation.NSString: a string object, as used for dictionary keys.
namespace Foundation
{
    public class NSString : NSObject
    {
        private readonly string value;

        public NSString(string value)
        {
            this.value = value;
        }

        public override string ToString() => value;

        public static implicit operator string(NSString value) => value?.value;
    }
}
