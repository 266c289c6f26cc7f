using System.Text;
using Daldevel.Cryptography;

namespace Daldevel.Utils
{
    public static class ObfuscationUtils
    {
        public static string Obfuscate(string value, string key)
        {
            return string.IsNullOrEmpty(value) ? value : Managed.EncryptWithKeyAsBase64String(value, Encoding.UTF8.GetBytes(key));
        }

        public static string Deobfuscate(string value, string key)
        {
            return string.IsNullOrEmpty(value) ? value : Managed.DecryptWithKeyAsUtf8String(value, Encoding.UTF8.GetBytes(key));
        }
    }

    public static class Logging
    {
        public static void LogSilentError(string message) => Daldevel.RemoteDesktopManager.Managers.LogManager.LogSilentError(message);
    }

    /// <summary>
    /// An object that completes itself once it is read back.
    /// </summary>
    public interface ISerializationEvents
    {
        void OnAfterDeserialization();
    }
}
