using System;
using System.Text;
using Daldevel.Cryptography;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class UnsafeEncryptionManager
    {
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
