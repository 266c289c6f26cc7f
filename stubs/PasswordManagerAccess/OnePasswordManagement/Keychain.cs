// Stand-in for the OnePasswordManagement library (a reader of 1Password's local keychain), which can't be had here.
// A keychain is a folder holding keychain.json: a PBKDF2 salt and iteration count and the items, encrypted with
// AES-GCM under the key derived from the master password. Create writes one.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace OnePasswordManagement
{
    public class KeychainItem
    {
        public string Uuid { get; set; }

        public string Title { get; set; }

        public string Username { get; set; }

        public string Password { get; set; }

        public string Url { get; set; }
    }

    public class Keychain
    {
        private const string FileName = "keychain.json";

        private readonly Dictionary<string, KeychainItem> items;

        private class Stored
        {
            public string Salt { get; set; }

            public int Iterations { get; set; }

            public string Nonce { get; set; }

            public string Data { get; set; }
        }

        public Keychain(string folder, string password)
        {
            string fileName = Path.Combine(folder ?? string.Empty, FileName);
            if (string.IsNullOrEmpty(folder) || !File.Exists(fileName))
                throw new ArgumentException("The 1Password data folder was not found", nameof(folder));

            Stored stored = JsonSerializer.Deserialize<Stored>(File.ReadAllText(fileName));
            byte[] key = Rfc2898DeriveBytes.Pbkdf2(password ?? string.Empty, Convert.FromBase64String(stored.Salt), stored.Iterations, HashAlgorithmName.SHA256, 32);
            byte[] data = Convert.FromBase64String(stored.Data);
            byte[] plain = new byte[data.Length - 16];
            try
            {
                using var aes = new AesGcm(key, 16);
                aes.Decrypt(Convert.FromBase64String(stored.Nonce), data.AsSpan(16), data.AsSpan(0, 16), plain);
            }
            catch (CryptographicException)
            {
                throw new ArgumentException("The master password is not correct", nameof(password));
            }
            items = JsonSerializer.Deserialize<KeychainItem[]>(plain).ToDictionary(i => i.Uuid);
        }

        public KeychainItem[] Items => items.Values.ToArray();

        public bool TryGetItem(string uuid, out KeychainItem item)
        {
            return items.TryGetValue(uuid ?? string.Empty, out item);
        }

        public static void Create(string folder, string password, KeychainItem[] items)
        {
            byte[] salt = RandomNumberGenerator.GetBytes(16);
            byte[] nonce = RandomNumberGenerator.GetBytes(12);
            const int iterations = 10000;
            byte[] key = Rfc2898DeriveBytes.Pbkdf2(password, salt, iterations, HashAlgorithmName.SHA256, 32);
            byte[] plain = JsonSerializer.SerializeToUtf8Bytes(items);
            byte[] data = new byte[plain.Length + 16];
            using (var aes = new AesGcm(key, 16))
                aes.Encrypt(nonce, plain, data.AsSpan(16), data.AsSpan(0, 16));
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, FileName), JsonSerializer.Serialize(new Stored
            {
                Salt = Convert.ToBase64String(salt),
                Iterations = iterations,
                Nonce = Convert.ToBase64String(nonce),
                Data = Convert.ToBase64String(data)
            }));
        }
    }
}
