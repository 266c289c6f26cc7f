using System.Linq;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.Utils;

namespace Daldevel.RemoteDesktopManager.Kernel
{
    public static class ActionService
    {
        /// <summary>
        /// Marks the engine's data source as the one to open at the next start.
        /// </summary>
        public static void SetDefaultDataSource(ConnectionEngine engine)
        {
            BaseConnectionDataSource selected = engine?.DataSource;
            BaseConnectionDataSource[] dataSources = DataSourceManager.DataSources;
            if (selected is null || dataSources.IsNullOrEmpty() || selected.IsDefault && dataSources.Count(d => d.IsDefault) == 1)
            {
                return;
            }
            foreach (BaseConnectionDataSource dataSource in dataSources)
            {
                dataSource.IsDefault = dataSource.ID == selected.ID;
            }
            OptionManager.SaveOptionsSensitive();
        }

        public static void ResolveSensitivesAndPasswords(ConnectionEngine engine, params Connection[] connections)
        {
            foreach (Connection connection in connections ?? System.Array.Empty<Connection>())
            {
                ResolveSensitivesAndPasswords(engine, connection);
            }
        }

        /// <summary>
        /// The value itself: a sensitive value is resolved when the entry's passwords are (ResolveSensitivesAndPasswords).
        /// </summary>
        public static string ResolveSensitiveOrPassword(ConnectionEngine engine, string value)
        {
            return value;
        }

        /// <summary>
        /// Entries checked out by the user are checked in when their session closes; the data sources here have no check-out.
        /// </summary>
        public static void CheckInAutomatically(ConnectionEngine engine, Connection connection, ConnectionWatcher connectionWatcher)
        {
            LogManager.LogDebug($"No check-out to end for {connection?.Name}");
        }

        /// <summary>
        /// Runs a macro entry (session tool) for an entry: its typing macro is typed into the entry's session.
        /// </summary>
        public static void ExecuteMacroScriptTool(ConnectionEngine engine, Connection connection, Connection macroConnection, ExecuteMacroScriptMode mode, bool prompt, bool silent)
        {
            if (macroConnection?.Events.AfterConnectionTypingMacro is string macro && macro.Length > 0)
            {
                SendKeyManager.Send(engine, macro, macroConnection.Events.AfterConnectionTypingMacroDelayValue, macroConnection.Events.AfterConnectionTypingMacroCommandDelayValue,
                    connection, connection != null && connection.AllowPasswordVariable && (engine.DataSource?.Context.AllowSendKeyPassword ?? false));
            }
        }

        /// <summary>
        /// Types the macro of a macro entry into the application that has the focus.
        /// </summary>
        public static void ExecuteTypingMacro(ConnectionEngine engine, Connection macroConnection)
        {
            ExecuteMacroScriptTool(engine, null, macroConnection, ExecuteMacroScriptMode.ExecuteAll, false, false);
        }

        public static void ResolvePasswords(ConnectionEngine engine, Connection connection, OpenConnectionParameter parameters)
        {
            EngineCurrencyManager.AssertNotNull(ref engine, true);
            engine.DataSource?.ResolvePasswords(engine, connection);
        }

        public static void ResolveSensitivesAndPasswords(ConnectionEngine engine, Connection connection)
        {
            EngineCurrencyManager.AssertNotNull(ref engine, true);
            engine.DataSource?.ResolveSensitives(engine, connection);
            engine.DataSource?.ResolvePasswords(engine, connection);
        }

        /// <summary>
        /// Makes a sub-connection a standalone entry of its parent's folder.
        /// </summary>
        public static Connection[] UnParentConnection(ConnectionEngine engine, Connection connection)
        {
            if (connection is null)
            {
                return System.Array.Empty<Connection>();
            }
            connection.ParentID = null;
            return new[] { connection };
        }
    }

    public static class ProfileService
    {
        public static void LogDebug(string message, ProfilerLevel level)
        {
            LogManager.LogDebug($"[{level}] {message}");
        }
    }

    /// <summary>
    /// The application lock (the service of Services.LockService).
    /// </summary>
    public static class LockService
    {
        private static readonly Services.ILockService service = new Services.LockService();

        public static bool IsLocked => service.IsLocked;

        public static void EnsureLockedIfNeeded() => service.EnsureLockedIfNeeded();

        public static bool EnsureApplicationUnlocked(string password) => service.EnsureApplicationUnlocked(password);

        public static string GoogleAuthenticatorKey
        {
            get => LockManager.GoogleAuthenticatorKey;
            set => LockManager.GoogleAuthenticatorKey = value;
        }

        public static void ClearApplicationLogon()
        {
            service.ClearApplicationLogon();
        }

        public static void SaveIntegratedFlag()
        {
            LockManager.SaveIntegratedFlag();
        }
    }
}
