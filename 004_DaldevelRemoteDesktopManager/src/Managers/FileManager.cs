using System;
using System.IO;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class FileManager
    {
        public const string SettingsDirectoryVariable = "DALDEVEL_SETTINGS_DIR";

        private static string settingsDirectory;

        public static string SettingsDirectory
        {
            get => settingsDirectory ?? Environment.GetEnvironmentVariable(SettingsDirectoryVariable);
            set => settingsDirectory = value;
        }

        public static string OptionsFileName => Path.Combine(SettingsDirectory, "RemoteDesktopManager.cfg");

        public static string OptionExtensionFileName => Path.Combine(SettingsDirectory, "RemoteDesktopManager.ext.cfg");

        public static string OptionEncryptionFileName => Path.Combine(SettingsDirectory, "RemoteDesktopManager.enc.cfg");
        public static string UpdateHistoryFileName => Path.Combine(SettingsDirectory, "UpdateHistory.xml");

        /// <summary>
        /// Empty files, one per file extension, whose icons the program shows for documents.
        /// </summary>
        public static string ExtensionsDirectory => Directory.CreateDirectory(Path.Combine(SettingsDirectory, "Extensions")).FullName;

        public static string LogFileName => Path.Combine(SettingsDirectory, "Logs", "RemoteDesktopManager.log");

        public static string TempDirectory => Path.GetTempPath();
    }
}
