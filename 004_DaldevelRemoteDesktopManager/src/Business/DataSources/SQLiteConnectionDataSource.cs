using System;
using System.ComponentModel;
using System.Data.Common;
using System.IO;
using System.Xml.Serialization;
using Daldevel.RemoteDesktopManager.Managers;
using Microsoft.Data.Sqlite;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    /// <summary>
    /// Entries kept in a SQLite database file, one row an entry (its XML), the settings in a row of their own.
    /// </summary>
    [Serializable]
    public class SQLiteConnectionDataSource : DbConnectionDataSource
    {
        /// <summary>
        /// The schema steps, one a version: the database's version is SQLite's user_version.
        /// </summary>
        private static readonly string[] steps =
        {
            "CREATE TABLE Connections (ID TEXT PRIMARY KEY, Name TEXT NOT NULL, ConnectionType INTEGER NOT NULL, GroupName TEXT, Data TEXT NOT NULL);" +
            "CREATE TABLE DatabaseInfo (Name TEXT PRIMARY KEY, Value TEXT);",
            "ALTER TABLE Connections ADD COLUMN LastUpdate TEXT;" +
            "CREATE INDEX IX_Connections_GroupName ON Connections (GroupName);"
        };

        [DefaultValue(null)]
        public string Database { get; set; }

        [XmlIgnore]
        public override DataSourceType DataSourceType => DataSourceType.SQLite;

        protected override char ParameterPrefix => '$';

        protected override string[] SchemaSteps => steps;

        internal override DbConnection CreateConnection()
        {
            var builder = new SqliteConnectionStringBuilder
            {
                DataSource = Database,
                Mode = IsReadOnly ? SqliteOpenMode.ReadOnly : SqliteOpenMode.ReadWriteCreate,
                Pooling = false
            };
            var connection = new SqliteConnection(builder.ConnectionString);
            connection.Open();
            return connection;
        }

        public override void Open()
        {
            try
            {
                string folder = Path.GetDirectoryName(Path.GetFullPath(Database));
                Directory.CreateDirectory(folder);
                using DbConnection connection = CreateConnection();
                IsReady = true;
            }
            catch (Exception ex) when (ex is SqliteException or IOException or UnauthorizedAccessException or ArgumentException)
            {
                IsReady = false;
                LogManager.LogError($"Unable to open the data source {Name} ({Database}): {ex.GetBaseException().Message}");
            }
        }

        protected override string OnDuplicateKey(string key) => $"ON CONFLICT({key}) DO UPDATE SET";

        protected override int ReadDatabaseVersion(DbCommand command)
        {
            command.CommandText = "PRAGMA user_version";
            return Convert.ToInt32(command.ExecuteScalar());
        }

        protected override void ApplySchemaStep(DbCommand command, string step, int version)
        {
            command.CommandText = step + $"PRAGMA user_version = {version};";
            command.ExecuteNonQuery();
        }
    }
}
