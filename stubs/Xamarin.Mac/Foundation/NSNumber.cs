// Stand-in for Xamarin.Mac's Foundation.NSNumber: a boxed number or boolean.
using System;
using System.Globalization;

namespace Foundation
{
    public class NSNumber : NSObject
    {
        private readonly object value;

        private NSNumber(object value)
        {
            this.value = value;
        }

        public static NSNumber FromBoolean(bool value)
        {
            return new NSNumber(value);
        }

        public static NSNumber FromInt32(int value)
        {
            return new NSNumber(value);
        }

        public int Int32Value => Convert.ToInt32(value, CultureInfo.InvariantCulture);

        public long LongValue => Convert.ToInt64(value, CultureInfo.InvariantCulture);

        public override string ToString()
        {
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }
    }
}
