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

        public static void Lock(bool minimize, bool isAutomatic = false) => service.Lock(minimize, isAutomatic);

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
