// Stand-in for Xamarin.Mac's Foundation.NSDictionary: keys and values, a key found by its text.
using System.Collections.Generic;

namespace Foundation
{
    public class NSDictionary : NSObject
    {
        public NSDictionary()
        {
        }

        public NSDictionary(IDictionary<NSObject, NSObject> items)
        {
            foreach (KeyValuePair<NSObject, NSObject> item in items)
            {
                Values[item.Key.ToString()] = item.Value;
            }
        }

        internal Dictionary<string, NSObject> Values { get; } = new Dictionary<string, NSObject>();

        public static NSDictionary FromObjectAndKey(NSObject obj, NSObject key)
        {
            var dictionary = new NSDictionary();
            dictionary.Values[key.ToString()] = obj;
            return dictionary;
        }

        public static NSDictionary FromObjectsAndKeys(NSObject[] objects, NSObject[] keys)
        {
            var dictionary = new NSDictionary();
            for (int i = 0; i < objects.Length && i < keys.Length; i++)
            {
                dictionary.Values[keys[i].ToString()] = objects[i];
            }
            return dictionary;
        }

        public NSObject ObjectForKey(NSObject key)
        {
            return Values.TryGetValue(key.ToString(), out NSObject value) ? value : null;
        }

        public NSObject ValueForKey(NSString key) => ObjectForKey(key);

        public bool ContainsKey(NSObject key)
        {
            return Values.ContainsKey(key.ToString());
        }
    }
}
