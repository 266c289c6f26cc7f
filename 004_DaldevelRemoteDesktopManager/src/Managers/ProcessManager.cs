using System.Diagnostics;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class ProcessManager
    {
        /// <summary>
        /// Starts a program, or opens a document or URL with the program that the desktop chooses for it (shellExecute).
        /// </summary>
        public static Process Start(string fileName, string arguments, bool shellExecute, bool waitForExit)
        {
            var process = Process.Start(new ProcessStartInfo(fileName, arguments ?? string.Empty) { UseShellExecute = shellExecute });
            if (waitForExit)
            {
                process?.WaitForExit();
            }
            return process;
        }
    }
}
