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
    }
}
