using System;

namespace Daldevel.Utils
{
    public static class StringUtils
    {
        public static string NullToEmpty(this string value)
        {
            return value ?? string.Empty;
        }

        public static string[] ToSingleArray(this string value)
        {
            return new[] { value };
        }

        public static string EnsureTraillingSlash(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return "\\";
            }
            return value.EndsWith('\\') ? value : value + "\\";
        }

        public static string FromSecureString(this System.Security.SecureString value)
        {
            return value is null ? null : new System.Net.NetworkCredential(string.Empty, value).Password;
        }

        public static string SecureStringToString(System.Security.SecureString value) => FromSecureString(value);

        public static System.Security.SecureString ToSecureString(this string value)
        {
            var result = new System.Security.SecureString();
            foreach (char c in value ?? string.Empty)
            {
                result.AppendChar(c);
            }
            result.MakeReadOnly();
            return result;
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

        public static Guid ToGuid(this string value)
        {
            return Guid.TryParse(value, out Guid result) ? result : Guid.Empty;
        }
    }
}
