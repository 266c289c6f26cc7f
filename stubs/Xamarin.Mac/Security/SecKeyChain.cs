// Stand-in for Xamarin.Mac's Security.SecKeyChain: the login keychain's generic passwords, kept in the file
// Keychain/passwords.json of the folder that DALDEVEL_SETTINGS_DIR names (in memory while it is not set).
// An item is found by its service and account.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace Security
{
    public static class SecKeyChain
    {
        private class Item
        {
            public string Service { get; set; }

            public string Account { get; set; }

            public string Data { get; set; }
        }

        private static readonly object sync = new object();
        private static readonly List<Item> memory = new List<Item>();

        public static string Folder
        {
            get
            {
                string settings = Environment.GetEnvironmentVariable(Foundation.NSUserDefaults.FolderVariable);
                return string.IsNullOrEmpty(settings) ? null : Path.Combine(settings, "Keychain");
            }
        }

        public static SecStatusCode AddGenericPassword(string serviceName, string accountName, byte[] password)
        {
            lock (sync)
            {
                List<Item> items = Load();
                if (items.Any(i => i.Service == serviceName && i.Account == accountName))
                    return SecStatusCode.DuplicateItem;
                items.Add(new Item { Service = serviceName, Account = accountName, Data = Convert.ToBase64String(password) });
                Save(items);
                return SecStatusCode.Success;
            }
        }

        public static SecStatusCode FindGenericPassword(string serviceName, string accountName, out byte[] password)
        {
            lock (sync)
            {
                Item item = Load().FirstOrDefault(i => i.Service == serviceName && i.Account == accountName);
                password = item == null ? null : Convert.FromBase64String(item.Data);
                return item == null ? SecStatusCode.ItemNotFound : SecStatusCode.Success;
            }
        }

        public static SecStatusCode Remove(SecRecord query)
        {
            lock (sync)
            {
                List<Item> items = Load();
                if (items.RemoveAll(i => Matches(i, query)) == 0)
                    return SecStatusCode.ItemNotFound;
                Save(items);
                return SecStatusCode.Success;
            }
        }

        public static SecStatusCode Update(SecRecord query, SecRecord attributesToUpdate)
        {
            lock (sync)
            {
                List<Item> items = Load();
                List<Item> found = items.Where(i => Matches(i, query)).ToList();
                if (found.Count == 0)
                    return SecStatusCode.ItemNotFound;
                foreach (Item item in found)
                {
                    item.Service = attributesToUpdate.Service ?? item.Service;
                    item.Account = attributesToUpdate.Account ?? item.Account;
                    if (attributesToUpdate.ValueData != null)
                        item.Data = Convert.ToBase64String(attributesToUpdate.ValueData.ToArray());
                }
                Save(items);
                return SecStatusCode.Success;
            }
        }

        private static bool Matches(Item item, SecRecord query)
        {
            return query.Kind == SecKind.GenericPassword
                && (query.Service == null || item.Service == query.Service)
                && (query.Account == null || item.Account == query.Account);
        }

        private static List<Item> Load()
        {
            string folder = Folder;
            if (folder == null)
                return memory;
            string fileName = Path.Combine(folder, "passwords.json");
            return File.Exists(fileName) ? JsonSerializer.Deserialize<List<Item>>(File.ReadAllText(fileName)) : new List<Item>();
        }

        private static void Save(List<Item> items)
        {
            string folder = Folder;
            if (folder == null)
                return;
            Directory.CreateDirectory(folder);
            string fileName = Path.Combine(folder, "passwords.json");
            File.WriteAllText(fileName, JsonSerializer.Serialize(items));
            File.SetUnixFileMode(fileName, UnixFileMode.UserRead | UnixFileMode.UserWrite);
        }
    }
}
