using System.Threading;
using Daldevel.Protocols;
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class DaldevelTerminalManager
    {
        /// <summary>
        /// Whether the entry's opened session has a built-in terminal to type the script into.
        /// </summary>
        public static bool IsTerminalScriptSupported(Connection connection)
        {
            return connection != null && OpenedConnectionManager.Find(connection.ID)?.Terminal != null;
        }

        /// <summary>
        /// Types each command followed by Enter into the session's terminal, waiting the delay (milliseconds) before each.
        /// </summary>
        public static void ExecuteTerminalScript(ConnectionEngine engine, Connection connection, string[] commands, int delay)
        {
            Xterm terminal = connection == null ? null : OpenedConnectionManager.Find(connection.ID)?.Terminal;
            if (terminal == null)
            {
                LogManager.LogError($"No terminal is open for {connection?.Name}");
                return;
            }
            ThreadManager.ExecuteInBackground(dummyObject =>
            {
                foreach (var command in commands)
                {
                    Thread.Sleep(delay);
                    terminal.SendText(command + "\r");
                }
            });
        }
    }
}
