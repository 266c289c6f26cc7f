using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.Utils
{
    public static class ObfuscationUtils
    {
        public static string Obfuscate(string value, string key) => UnsafeEncryptionManager.Obfuscate(value, key);

        public static string Deobfuscate(string value, string key) => UnsafeEncryptionManager.Deobfuscate(value, key);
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
