using System;
using System.IO;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class LogManager
    {
        private static readonly object sync = new object();

        public static void LogInfo(string message)
        {
            Write("INFO", message);
        }

        public static void LogDebug(string message)
        {
            Write("DEBUG", message);
        }

        public static void LogDebug(Exception ex, bool showMessage = false, bool alwaysLogToFile = false)
        {
            Write("DEBUG", ex.ToString());
        }

        public static void LogDebugErrorWithoutErrorHandling(Exception ex)
        {
            LogDebug(ex);
        }

        public static void LogError(string message)
        {
            Write("ERROR", message);
            Console.Error.WriteLine(message);
        }

        public static void LogSilentError(string message)
        {
            Write("ERROR", message);
        }

        public static void LogSilentError(Exception ex)
        {
            Write("ERROR", ex.ToString());
        }

        public static void LogSilentError(Exception ex, bool alwaysLogToFile)
        {
            LogSilentError(ex);
        }

        /// <summary>
        /// The key agent signed with one of its keys.
        /// </summary>
        public static void LogKeyAgentKeyUsed(string message)
        {
            Write("INFO", "Key agent: key used " + message);
        }

        private static void Write(string level, string message)
        {
            string line = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [{level}] {message}{Environment.NewLine}";
            lock (sync)
            {
                if (string.IsNullOrEmpty(FileManager.SettingsDirectory))
                {
                    Console.Error.Write(line);
                    return;
                }

                string fileName = FileManager.LogFileName;
                Directory.CreateDirectory(Path.GetDirectoryName(fileName));
                File.AppendAllText(fileName, line);
            }
        }
    }
}
