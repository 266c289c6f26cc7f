// Stand-in for Xamarin.Mac's Foundation.NSDate: a point in time, convertible to and from DateTime.
using System;

namespace Foundation
{
    public class NSDate : NSObject
    {
        private static readonly DateTime ReferenceDate = new DateTime(2001, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        public double SecondsSinceReferenceDate { get; }

        private NSDate(double seconds)
        {
            SecondsSinceReferenceDate = seconds;
        }

        public static NSDate Now => (NSDate)DateTime.UtcNow;

        public static explicit operator DateTime(NSDate date) => ReferenceDate.AddSeconds(date.SecondsSinceReferenceDate);

        public static explicit operator NSDate(DateTime date) => new NSDate((date.ToUniversalTime() - ReferenceDate).TotalSeconds);
    }
}
