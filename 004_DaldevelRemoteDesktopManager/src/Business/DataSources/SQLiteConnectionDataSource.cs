using System;
using System.Collections.Generic;
using System.ComponentModel;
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
    public class SQLiteConnectionDataSource : BaseConnectionDataSource
    {
        private static XmlSerializer connectionSerializer;
        private SQLiteUpgrader upgrader;

        [DefaultValue(null)]
        public string Database { get; set; }

        [XmlIgnore]
        public override DataSourceType DataSourceType => DataSourceType.SQLite;

        [XmlIgnore]
        public override DatabaseUpgrader Upgrader => upgrader ??= new SQLiteUpgrader(this);

        private static XmlSerializer ConnectionSerializer => connectionSerializer ??= new XmlSerializer(typeof(Connection));

        internal SqliteConnection CreateConnection()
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
                using SqliteConnection connection = CreateConnection();
                IsReady = true;
            }
            catch (Exception ex) when (ex is SqliteException or IOException or UnauthorizedAccessException or ArgumentException)
            {
                IsReady = false;
                LogManager.LogError($"Unable to open the data source {Name} ({Database}): {ex.GetBaseException().Message}");
            }
        }

        private bool CheckReady()
        {
            if (!IsReady)
            {
                return false;
            }
            if (Upgrader.IsUpgradeRequired)
            {
                LogManager.LogInfo($"The database of {Name} needs an upgrade (version {Upgrader.DatabaseVersion}).");
                return false;
            }
            return true;
        }

        public override Connection[] LoadConnections()
        {
            var result = new List<Connection>();
            if (!CheckReady())
            {
                return result.ToArray();
            }
            using SqliteConnection connection = CreateConnection();
            using SqliteCommand command = connection.CreateCommand();
            command.CommandText = "SELECT Data FROM Connections";
            using SqliteDataReader reader = command.ExecuteReader();
            while (reader.Read())
            {
                using var text = new StringReader(reader.GetString(0));
                result.Add((Connection)ConnectionSerializer.Deserialize(text));
            }
            return result.ToArray();
        }

        public override void SaveConnection(Connection connection)
        {
            using var writer = new StringWriter();
            ConnectionSerializer.Serialize(writer, connection);
            Execute("INSERT INTO Connections (ID, Name, ConnectionType, GroupName, Data, LastUpdate) VALUES ($id, $name, $type, $group, $data, $update) " +
                    "ON CONFLICT(ID) DO UPDATE SET Name = $name, ConnectionType = $type, GroupName = $group, Data = $data, LastUpdate = $update",
                ("$id", connection.IDString), ("$name", connection.Name), ("$type", (int)connection.ConnectionType), ("$group", connection.Group),
                ("$data", writer.ToString()), ("$update", DateTime.UtcNow.ToString("o")));
        }

        public override void DeleteConnection(Connection connection)
        {
            Execute("DELETE FROM Connections WHERE ID = $id", ("$id", connection.IDString));
        }

        public override DataSourceSettings LoadDataSourceSettings()
        {
            if (!CheckReady())
            {
                return new DataSourceSettings();
            }
            using SqliteConnection connection = CreateConnection();
            using SqliteCommand command = connection.CreateCommand();
            command.CommandText = "SELECT Value FROM DatabaseInfo WHERE Name = 'DataSourceSettings'";
            return DataSourceSettings.FromXml(command.ExecuteScalar() as string) ?? new DataSourceSettings();
        }

        protected override void StoreDataSourceSettings(DataSourceSettings settings)
        {
            Execute("INSERT INTO DatabaseInfo (Name, Value) VALUES ('DataSourceSettings', $value) ON CONFLICT(Name) DO UPDATE SET Value = $value",
                ("$value", settings.ToXml()));
        }

        private void Execute(string sql, params (string Name, object Value)[] parameters)
        {
            if (!CheckReady())
            {
                throw new InvalidOperationException($"The data source {Name} is not ready.");
            }
            using SqliteConnection connection = CreateConnection();
            using SqliteCommand command = connection.CreateCommand();
            command.CommandText = sql;
            foreach ((string name, object value) in parameters)
            {
                command.Parameters.AddWithValue(name, value ?? DBNull.Value);
            }
            command.ExecuteNonQuery();
        }

        /// <summary>
        /// The schema steps, one a version: the database's version is SQLite's user_version.
        /// </summary>
        private sealed class SQLiteUpgrader : DatabaseUpgrader
        {
            private static readonly string[] steps =
            {
                "CREATE TABLE Connections (ID TEXT PRIMARY KEY, Name TEXT NOT NULL, ConnectionType INTEGER NOT NULL, GroupName TEXT, Data TEXT NOT NULL);" +
                "CREATE TABLE DatabaseInfo (Name TEXT PRIMARY KEY, Value TEXT);",
                "ALTER TABLE Connections ADD COLUMN LastUpdate TEXT;" +
                "CREATE INDEX IX_Connections_GroupName ON Connections (GroupName);"
            };

            private readonly SQLiteConnectionDataSource dataSource;

            public SQLiteUpgrader(SQLiteConnectionDataSource dataSource)
            {
                this.dataSource = dataSource;
            }

            public override int CurrentVersion => steps.Length;

            public override int DatabaseVersion
            {
                get
                {
                    using SqliteConnection connection = dataSource.CreateConnection();
                    using SqliteCommand command = connection.CreateCommand();
                    command.CommandText = "PRAGMA user_version";
                    return Convert.ToInt32(command.ExecuteScalar());
                }
            }

            public override bool Upgrade()
            {
                try
                {
                    using SqliteConnection connection = dataSource.CreateConnection();
                    int version = DatabaseVersion;
                    using SqliteTransaction transaction = connection.BeginTransaction();
                    for (; version < steps.Length; version++)
                    {
                        using SqliteCommand command = connection.CreateCommand();
                        command.Transaction = transaction;
                        command.CommandText = steps[version] + $"PRAGMA user_version = {version + 1};";
                        command.ExecuteNonQuery();
                    }
                    transaction.Commit();
                    LogManager.LogInfo($"The database of {dataSource.Name} is at version {version}.");
                    return true;
                }
                catch (SqliteException ex)
                {
                    LogManager.LogError($"Unable to upgrade the database of {dataSource.Name}: {ex.Message}");
                    return false;
                }
            }
        }
    }
}
