using System;
using System.Security.Cryptography;
using System.Text;

namespace Daldevel.Utils
{
    public static class UnsafeEncryptionUtils
    {
        /// <summary>
        /// The SHA-256 hash of a text's UTF-8 bytes, in hexadecimal.
        /// </summary>
        public static string CreateSHAHash(string value)
        {
            return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(value ?? string.Empty)));
        }
    }
}
