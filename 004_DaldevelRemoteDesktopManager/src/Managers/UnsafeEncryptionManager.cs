using System;
using System.Text;
using Daldevel.Cryptography;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class UnsafeEncryptionManager
    {
        public const string Separator = "|";

        /// <summary>
        /// This installation's key.
        /// </summary>
        public static byte[] GetKey()
        {
            return UserDefaultsManager.ApplicationInstallUniqueID.ToByteArray();
        }

        /// <summary>
        /// A salt tied to this machine: the given one (a new one when none is given) with the machine's name.
        /// </summary>
        public static string CreateMachineSalt(string salt)
        {
            return (string.IsNullOrEmpty(salt) ? Guid.NewGuid().ToString("N") : salt) + Environment.MachineName;
        }

        public static string EncryptWithSalt(string value, byte[] key, string salt)
        {
            return Managed.EncryptWithKeyAsBase64String(value, Salted(key, salt));
        }

        public static string DecryptWithSalt(string value, byte[] key, string salt)
        {
            return Managed.DecryptWithKeyAsUtf8String(value, Salted(key, salt));
        }

        public static void ExecuteAfterDeserialization(Daldevel.Utils.ISerializationEvents value)
        {
            value?.OnAfterDeserialization();
        }

        private static byte[] Salted(byte[] key, string salt)
        {
            byte[] saltBytes = Encoding.UTF8.GetBytes(salt ?? string.Empty);
            byte[] result = new byte[key.Length + saltBytes.Length];
            key.CopyTo(result, 0);
            saltBytes.CopyTo(result, key.Length);
            return result;
        }

        public static string Obfuscate(string value, string key)
        {
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }
            return Managed.EncryptWithKeyAsBase64String(value, Encoding.UTF8.GetBytes(key));
        }

        public static string Deobfuscate(string value, string key)
        {
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }
            return Managed.DecryptWithKeyAsUtf8String(value, Encoding.UTF8.GetBytes(key));
        }

        /// <summary>
        /// A SHA-256 hash of the text, in hex: tells whether a text changed.
        /// </summary>
        public static string CreateHash(string value)
        {
            return System.Convert.ToHexString(System.Security.Cryptography.SHA256.HashData(System.Text.Encoding.UTF8.GetBytes(value ?? string.Empty)));
        }
    }
}
