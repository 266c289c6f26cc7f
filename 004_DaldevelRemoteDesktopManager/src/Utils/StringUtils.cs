using System;

namespace Daldevel.Utils
{
    public static class StringUtils
    {
        public static string NullToEmpty(this string value)
        {
            return value ?? string.Empty;
        }

        public static string EncodeBase64(byte[] data)
        {
            return Convert.ToBase64String(data);
        }

        public static byte[] DecodeBase64(string value)
        {
            return Convert.FromBase64String(value);
        }

        public static string F(this string format, params object[] args)
        {
            return string.Format(format, args);
        }
    }
}
