// Stand-in for Xamarin.Mac's Foundation.NSUserDefaults: the user's defaults, kept as JSON in NSUserDefaults.json in
// the folder that the DALDEVEL_SETTINGS_DIR environment variable names (in memory only while it is not set).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace Foundation
{
    public class NSUserDefaults : NSObject
    {
        public const string FolderVariable = "DALDEVEL_SETTINGS_DIR";

        private static readonly object sync = new object();
        private static NSUserDefaults standard;

        private readonly string fileName;
        private readonly Dictionary<string, string> values;

        private NSUserDefaults(string fileName)
        {
            this.fileName = fileName;
            values = fileName != null && File.Exists(fileName)
                ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(fileName)) ?? new Dictionary<string, string>()
                : new Dictionary<string, string>();
        }

        public static NSUserDefaults StandardUserDefaults
        {
            get
            {
                lock (sync)
                {
                    if (standard == null)
                    {
                        string folder = Environment.GetEnvironmentVariable(FolderVariable);
                        standard = new NSUserDefaults(string.IsNullOrEmpty(folder) ? null : Path.Combine(folder, "NSUserDefaults.json"));
                    }
                    return standard;
                }
            }
        }

        public static void ResetStandardUserDefaults()
        {
            lock (sync)
            {
                standard = null;
            }
        }

        public NSDictionary ToDictionary()
        {
            lock (sync)
            {
                return new NSDictionary(values.ToDictionary(p => (NSObject)new NSString(p.Key), p => (NSObject)new NSString(p.Value)));
            }
        }

        public string StringForKey(string key)
        {
            lock (sync)
            {
                return values.TryGetValue(key, out string value) ? value : null;
            }
        }

        public bool BoolForKey(string key)
        {
            string value = StringForKey(key);
            if (bool.TryParse(value, out bool result))
            {
                return result;
            }
            return long.TryParse(value, out long number) && number != 0;
        }

        public void SetString(string value, string key)
        {
            Set(key, value);
        }

        public void SetValueForKey(NSObject value, NSString key)
        {
            Set(key.ToString(), value?.ToString());
        }

        public void RemoveObject(string key)
        {
            Set(key, null);
        }

        private void Set(string key, string value)
        {
            lock (sync)
            {
                if (value == null)
                {
                    values.Remove(key);
                }
                else
                {
                    values[key] = value;
                }

                if (fileName != null)
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(fileName));
                    File.WriteAllText(fileName, JsonSerializer.Serialize(values));
                }
            }
        }
    }
}
