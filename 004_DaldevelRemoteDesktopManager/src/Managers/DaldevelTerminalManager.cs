using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// A session's built-in terminal, as far as scripts typed into it go.
    /// </summary>
    public interface ITerminalScriptTarget
    {
        /// <summary>
        /// Sends each command followed by Enter, waiting the delay (milliseconds) between two of them.
        /// </summary>
        void ExecuteScript(string[] commands, int delay);
    }

    public static class DaldevelTerminalManager
    {
        /// <summary>
        /// Whether the entry's opened session has a built-in terminal to type the script into.
        /// </summary>
        public static bool IsTerminalScriptSupported(Connection connection)
        {
            return connection != null && OpenedConnectionManager.Find(connection.ID)?.Terminal != null;
        }

        public static void ExecuteTerminalScript(ConnectionEngine engine, Connection connection, string[] commands, int delay)
        {
            ITerminalScriptTarget terminal = connection == null ? null : OpenedConnectionManager.Find(connection.ID)?.Terminal;
            if (terminal == null)
            {
                LogManager.LogError($"No terminal is open for {connection?.Name}");
                return;
            }
            terminal.ExecuteScript(commands, delay);
        }
    }
}
