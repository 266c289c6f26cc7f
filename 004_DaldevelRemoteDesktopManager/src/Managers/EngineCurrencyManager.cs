using System;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// The engine in use: the one of the selected data source, or an empty one before any is selected.
    /// </summary>
    public static class EngineCurrencyManager
    {
        private static readonly ConnectionEngine emptyEngine = new ConnectionEngine(null);
        private static ConnectionEngine currentEngine;

        public static ConnectionEngine CurrentEngine => currentEngine ?? emptyEngine;

        public static ConnectionEngine CurrentUIEngine => CurrentEngine;

        public static ConnectionEngine DataSourceEngine => CurrentEngine;

        internal static void SetCurrentEngine(ConnectionEngine engine)
        {
            currentEngine = engine;
        }

        public static void AssertNotNull(ref ConnectionEngine engine)
        {
            AssertNotNull(ref engine, false);
        }

        /// <summary>
        /// Puts the current engine in place of a missing one.
        /// </summary>
        public static void AssertNotNull(ref ConnectionEngine engine, bool useCurrent)
        {
            if (engine != null)
            {
                return;
            }
            if (!useCurrent && currentEngine is null)
            {
                LogManager.LogDebug("No engine given and no data source selected: " + Environment.StackTrace);
            }
            engine = CurrentEngine;
        }
    }
}
