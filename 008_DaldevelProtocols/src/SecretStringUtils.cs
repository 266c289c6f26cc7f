/*
 * Static wrappers over SecretString that pass null through: FromString and ToString both return
 * null for null input.
 */
namespace Daldevel.Protocols
{
    public static class SecretStringUtils
    {
        public static SecretString EmptySecretString => SecretString.Empty;

        public static SecretString FromString(string s)
        {
            return SecretString.FromString(s);
        }

        public static string ToString(SecretString value)
        {
            if (value == null)
            {
                return null;
            }

            return value.ToString();
        }
    }
}
