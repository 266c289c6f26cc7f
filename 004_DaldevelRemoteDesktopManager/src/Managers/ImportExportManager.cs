using System;
using System.Collections.Generic;
using System.Linq;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// Entries exported as XML (the clipboard's format), with the data source that they come from.
    /// </summary>
    [Serializable]
    public class RDMExport
    {
        public int Version { get; set; }

        public string DatabaseID { get; set; }

        public Connection[] Connections { get; set; }
    }

    public class ImportResult
    {
        /// <summary>
        /// The entries read.
        /// </summary>
        public Connection[] Connections { get; set; } = Array.Empty<Connection>();

        /// <summary>
        /// The entries added to the data source.
        /// </summary>
        public Connection[] Added { get; set; } = Array.Empty<Connection>();
    }

    public static class ImportExportManager
    {
        /// <summary>
        /// Adds the entries of an export to the folder given: their folders below it, entries that the data source
        /// holds already as new entries.
        /// </summary>
        public static ImportResult ImportFromRDMString(ConnectionEngine engine, string currentGroup, string content)
        {
            EngineCurrencyManager.AssertNotNull(ref engine, true);
            if (!(SerializationManager.LoadObjectFromString(content, typeof(RDMExport), true) is RDMExport export) || export.Connections == null)
            {
                return null;
            }

            var added = new List<Connection>();
            foreach (Connection connection in export.Connections)
            {
                if (engine.Connections.Any(x => x.ID == connection.ID))
                {
                    connection.ID = Guid.NewGuid();
                }
                if (!string.IsNullOrEmpty(currentGroup))
                {
                    connection.Group = string.IsNullOrEmpty(connection.Group) ? currentGroup : currentGroup.TrimEnd('\\') + "\\" + connection.Group;
                }
                ConnectionManager.SaveConnection(engine, connection);
                added.Add(connection);
            }
            return new ImportResult { Connections = export.Connections, Added = added.ToArray() };
        }

        public static void ShowImportStatus(ImportResult result)
        {
            UIService.ShowMessage($"{result.Added.Length} of {result.Connections.Length} entries added.");
        }
    }
}
