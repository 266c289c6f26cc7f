// Stand-in for Xamarin.Mac's AppKit.NSPasteboard: an in-memory pasteboard. Data is kept by type; items with a
// data provider are asked for their data when a type is read (lazy rendering).
using System;
using System.Collections.Generic;
using System.Linq;
using Foundation;

namespace AppKit
{
    public class NSPasteboard : NSObject
    {
        private readonly object sync = new object();

        private readonly Dictionary<string, byte[]> data = new Dictionary<string, byte[]>();

        private readonly List<string> types = new List<string>();

        private readonly List<NSPasteboardItem> items = new List<NSPasteboardItem>();

        // The legacy name of the string type reads and writes the same data as its uniform type identifier.
        private const string LegacyStringType = "NSStringPboardType";

        public static NSPasteboard GeneralPasteboard { get; } = new NSPasteboard();

        public static NSString NSPasteboardTypeString { get; } = new NSString("public.utf8-plain-text");

        private static string Normalize(string type) => type == LegacyStringType ? NSPasteboardTypeString : type;

        public nint ChangeCount { get; private set; }

        public string[] Types
        {
            get
            {
                lock (sync)
                {
                    return types.ToArray();
                }
            }
        }

        public NSPasteboardItem[] PasteboardItems
        {
            get
            {
                lock (sync)
                {
                    return items.ToArray();
                }
            }
        }

        public nint ClearContents()
        {
            lock (sync)
            {
                data.Clear();
                types.Clear();
                items.Clear();
                return ++ChangeCount;
            }
        }

        public nint DeclareTypes(string[] newTypes, NSObject newOwner)
        {
            lock (sync)
            {
                ClearContents();
                types.AddRange(newTypes.Select(Normalize).Distinct());
                items.Add(new NSPasteboardItem());
                return ChangeCount;
            }
        }

        public bool WriteObjects(NSPasteboardItem[] objects)
        {
            lock (sync)
            {
                foreach (var item in objects)
                {
                    items.Add(item);
                    types.AddRange(item.Types.Where(x => !types.Contains(x)));
                }

                return true;
            }
        }

        public bool SetDataForType(NSData value, string type)
        {
            type = Normalize(type);
            lock (sync)
            {
                data[type] = value.ToArray();

                if (!types.Contains(type))
                {
                    types.Add(type);
                }

                if (items.Count == 0)
                {
                    items.Add(new NSPasteboardItem());
                }

                return true;
            }
        }

        public bool SetStringForType(string value, string type)
        {
            using var nsData = NSData.FromArray(System.Text.Encoding.UTF8.GetBytes(value));
            return SetDataForType(nsData, type);
        }

        public NSData GetDataForType(string type)
        {
            type = Normalize(type);
            NSPasteboardItem provided;

            lock (sync)
            {
                if (data.TryGetValue(type, out var bytes))
                {
                    return NSData.FromArray(bytes);
                }

                provided = items.FirstOrDefault(x => x.Provider != null && x.Types.Contains(type));
            }

            if (provided == null)
            {
                return null;
            }

            if (!provided.Data.ContainsKey(type))
            {
                provided.Provider.ProvideDataForType(this, provided, type);
            }

            lock (sync)
            {
                if (data.TryGetValue(type, out var bytes) || provided.Data.TryGetValue(type, out bytes))
                {
                    return NSData.FromArray(bytes);
                }
                return null;
            }
        }

        public string GetStringForType(string type)
        {
            using var nsData = GetDataForType(type);
            return nsData == null ? null : System.Text.Encoding.UTF8.GetString(nsData.ToArray());
        }
    }
}
