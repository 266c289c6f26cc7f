using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using AppKit;
using Daldevel.RemoteDesktopManager.Business.Options;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.Protocols;

namespace Daldevel.RemoteDesktopManager
{
    public static class Program
    {
        private const string SettingsOption = "--settings";

        public static int Main(string[] args)
        {
            string settingsDirectory = GetSettingsDirectory(args);
            if (string.IsNullOrEmpty(settingsDirectory))
            {
                Console.Error.WriteLine($"The settings folder is missing: give {SettingsOption} <folder> or set {FileManager.SettingsDirectoryVariable}.");
                return 2;
            }

            settingsDirectory = Path.GetFullPath(settingsDirectory);
            Directory.CreateDirectory(settingsDirectory);
            FileManager.SettingsDirectory = settingsDirectory;
            // The macOS stand-in keeps the user defaults in the same folder.
            Environment.SetEnvironmentVariable(FileManager.SettingsDirectoryVariable, settingsDirectory);
            NSApplication.Init();
            DaldevelProtocols.SshKnownHostsPath = Path.Combine(settingsDirectory, "known_hosts");
            DaldevelProtocols.SslCertificateKnownHostsPath = Path.Combine(settingsDirectory, "known_certificates");
            DaldevelProtocols.Initialize();

            LogManager.LogInfo($"Starting {ApplicationManager.ApplicationName} {ApplicationManager.Version}, settings in {settingsDirectory}");
            LogManager.LogInfo("Installation " + UserDefaultsManager.ApplicationInstallUniqueID);
            LogManager.LogInfo(DaldevelProtocols.Version);

            bool firstStart = !OptionManager.OptionsFileExists;
            Option options = OptionManager.LoadOptions();
            if (firstStart)
            {
                OptionManager.SaveOptions(false);
                LogManager.LogInfo("First start: options created in " + FileManager.OptionsFileName);
            }
            else
            {
                LogManager.LogInfo("Options read from " + FileManager.OptionsFileName);
            }

            RegistrationManager.GetJwtForSerial(RegistrationManager.Serial);
            if (RegistrationManager.IsTrial)
            {
                int remainingDays = RegistrationManager.TrialRemainingDays;
                if (remainingDays <= 0)
                {
                    LogManager.LogError("The trial period is over: a licence is needed.");
                    return 3;
                }
                LogManager.LogInfo($"Trial: {remainingDays} days remaining");
            }
            else
            {
                LogManager.LogInfo("Registered");
            }

            LogManager.LogInfo($"Check for updates at start: {options.CheckForUpdateAtStartup}, key agent at start: {options.StartKeyAgentOnApplicationStart}");

            using (new Timer(_ => NSApplication.SharedApplication.BeginInvokeOnMainThread(Application.RaiseTick), null, 1000, 1000))
            {
                LogManager.LogInfo("Run loop started");
                NSApplication.Main(args);
            }
            LogManager.LogInfo("Run loop stopped");

            OptionManager.SaveOptions(false);
            LogManager.LogInfo("Stopped");
            return 0;
        }

        private static string GetSettingsDirectory(string[] args)
        {
            int index = Array.IndexOf(args, SettingsOption);
            if (index >= 0 && index + 1 < args.Length)
            {
                return args[index + 1];
            }
            return Environment.GetEnvironmentVariable(FileManager.SettingsDirectoryVariable);
        }
    }
}
