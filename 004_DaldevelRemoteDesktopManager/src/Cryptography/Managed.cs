using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Daldevel.Cryptography
{
    public static class Managed
    {
        public static byte[] GenerateKey(int size)
        {
            return RandomNumberGenerator.GetBytes(size);
        }

        public static string EncryptWithKeyAsBase64String(string value, byte[] key)
        {
            using (var aes = Aes.Create())
            {
                aes.Key = SHA256.HashData(key);
                aes.GenerateIV();
                using (var output = new MemoryStream())
                {
                    output.Write(aes.IV, 0, aes.IV.Length);
                    byte[] data = Encoding.UTF8.GetBytes(value);
                    byte[] cipher = aes.EncryptCbc(data, aes.IV);
                    output.Write(cipher, 0, cipher.Length);
                    return Convert.ToBase64String(output.ToArray());
                }
            }
        }

        public static string DecryptWithKeyAsUtf8String(string value, byte[] key)
        {
            byte[] data = Convert.FromBase64String(value);
            using (var aes = Aes.Create())
            {
                aes.Key = SHA256.HashData(key);
                byte[] iv = data.AsSpan(0, 16).ToArray();
                byte[] plain = aes.DecryptCbc(data.AsSpan(16), iv);
                return Encoding.UTF8.GetString(plain);
            }
        }
    }
}
