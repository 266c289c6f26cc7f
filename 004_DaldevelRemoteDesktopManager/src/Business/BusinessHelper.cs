using System;
using System.Reflection;

namespace Daldevel.RemoteDesktopManager.Business
{
    public static class BusinessHelper
    {
        /// <summary>
        /// Runs a command line in the shell (/bin/sh -c), in the user's home folder or the folder given, after waiting
        /// waitBeforeStart seconds; with waitForExit, waits up to timeout seconds (0: no limit) and ends it after that.
        /// Admin rights are asked with sudo (no password prompt). A pause needs a terminal window: it is not kept here.
        /// </summary>
        public static int? RunCommandLine(ConnectionEngine engine, string commandLine, bool useDefaultWorkingDirectory, string workingDirectory, bool waitForExit, int timeout, bool runAsAdmin, bool expandVariables, bool pause, int waitBeforeStart)
        {
            if (string.IsNullOrWhiteSpace(commandLine))
            {
                return null;
            }
            if (expandVariables)
            {
                commandLine = Managers.VariableManager.ExpandVariables(engine, commandLine);
            }
            if (waitBeforeStart > 0)
            {
                System.Threading.Thread.Sleep(waitBeforeStart * 1000);
            }

            var startInfo = new System.Diagnostics.ProcessStartInfo(runAsAdmin && Environment.UserName != "root" ? "sudo" : "/bin/sh") { UseShellExecute = false };
            if (runAsAdmin && Environment.UserName != "root")
            {
                startInfo.ArgumentList.Add("-n");
                startInfo.ArgumentList.Add("/bin/sh");
            }
            startInfo.ArgumentList.Add("-c");
            startInfo.ArgumentList.Add(commandLine);
            startInfo.WorkingDirectory = useDefaultWorkingDirectory || string.IsNullOrEmpty(workingDirectory)
                ? Environment.GetFolderPath(Environment.SpecialFolder.UserProfile)
                : workingDirectory;

            Managers.LogManager.LogDebug("Running: " + commandLine);
            using var process = System.Diagnostics.Process.Start(startInfo);
            if (!waitForExit)
            {
                return null;
            }
            if (!process.WaitForExit(timeout > 0 ? timeout * 1000 : -1))
            {
                process.Kill(true);
                Managers.LogManager.LogError("The command did not end in time: " + commandLine);
                return null;
            }
            return process.ExitCode;
        }

        public static object GetProperty(object source, string containerName, string propertyName)
        {
            object container = string.IsNullOrEmpty(containerName) ? source : GetPropertyValue(source, containerName);
            return container == null ? null : GetPropertyValue(container, propertyName);
        }

        private static object GetPropertyValue(object source, string propertyName)
        {
            PropertyInfo property = source.GetType().GetProperty(propertyName, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
            return property?.GetValue(source);
        }
    }
}
