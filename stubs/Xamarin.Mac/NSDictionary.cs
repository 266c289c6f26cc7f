// Stand-in for Xamarin.Mac's Foundation.NSDictionary: a read-only copy of key/value pairs.
using System.Collections.Generic;

namespace Foundation
{
    public class NSDictionary : NSObject
    {
        private readonly Dictionary<NSObject, NSObject> items;

        public NSDictionary(IDictionary<NSObject, NSObject> items)
        {
            this.items = new Dictionary<NSObject, NSObject>(items);
        }

        public bool ContainsKey(NSObject key)
        {
            return items.ContainsKey(key);
        }
    }
}
