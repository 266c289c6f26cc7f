// Stand-in for Xamarin.Mac's Foundation.NSDictionary: keys and values.
using System.Collections.Generic;

namespace Foundation
{
    public class NSDictionary : NSObject
    {
        internal Dictionary<string, NSObject> Values { get; } = new Dictionary<string, NSObject>();

        public static NSDictionary FromObjectAndKey(NSObject obj, NSObject key)
        {
            var dictionary = new NSDictionary();
            dictionary.Values[key.ToString()] = obj;
            return dictionary;
        }
    }
}
