// Stand-in for Xamarin.Mac's Foundation.NSString: an immutable string, equal to another NSString with the same text.
namespace Foundation
{
    public class NSString : NSObject
    {
        private readonly string value;

        public NSString(string value)
        {
            this.value = value ?? string.Empty;
        }

        public static NSString FromData(NSData data, NSStringEncoding encoding)
        {
            if (data == null)
            {
                return null;
            }
            try
            {
                return new NSString(new System.Text.UTF8Encoding(false, true).GetString(data.ToArray()));
            }
            catch (System.Text.DecoderFallbackException)
            {
                return null;
            }
        }

        public override string ToString()
        {
            return value;
        }

        public override bool Equals(object obj)
        {
            return obj is NSString other && other.value == value;
        }

        public override int GetHashCode()
        {
            return value.GetHashCode();
        }

        public static implicit operator string(NSString value)
        {
            return value?.value;
        }

        public static explicit operator NSString(string value)
        {
            return value == null ? null : new NSString(value);
        }
    }

    public enum NSStringEncoding : ulong
    {
        UTF8 = 4,
    }
}
