// Stand-in for Xamarin.Mac's AppKit.NSPasteboardItem: the types an item offers and the provider of its data.
using System.Collections.Generic;
using Foundation;

namespace AppKit
{
    public class NSPasteboardItem : NSObject
    {
        internal List<string> Types { get; } = new List<string>();

        internal NSPasteboardItemDataProvider Provider { get; private set; }

        internal Dictionary<string, byte[]> Data { get; } = new Dictionary<string, byte[]>();

        public bool SetStringForType(string value, string type)
        {
            Data[type] = System.Text.Encoding.UTF8.GetBytes(value ?? string.Empty);
            return true;
        }

        public bool SetDataProviderForTypes(NSPasteboardItemDataProvider dataProvider, string[] types)
        {
            Provider = dataProvider;
            Types.AddRange(types);
            return true;
        }
    }
}
