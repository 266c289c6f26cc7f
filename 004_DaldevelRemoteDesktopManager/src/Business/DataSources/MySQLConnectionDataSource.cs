using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Xml.Serialization;
using Daldevel.RemoteDesktopManager.Managers;
using MySqlConnector;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    /// <summary>
    /// Entries kept in a MySQL database, one row an entry (its XML), the settings and the schema version in rows of their own.
    /// </summary>
    [Serializable]
    public class MySQLConnectionDataSource : BaseConnectionDataSource
    {
        private static XmlSerializer connectionSerializer;
        private MySQLUpgrader upgrader;

        [DefaultValue(null)]
        public string Server { get; set; }

        [DefaultValue(3306)]
        public int Port { get; set; } = 3306;

        [DefaultValue(null)]
        public string Database { get; set; }

        [DefaultValue(null)]
        public string UserName { get; set; }

        [DefaultValue(null)]
        public string Password { get; set; }

        [XmlIgnore]
        public override DataSourceType DataSourceType => DataSourceType.MySQL;

        [XmlIgnore]
        public override bool IsAdvancedDataSource => true;

        [XmlIgnore]
        public override bool SupportPingOnline => true;

        [XmlIgnore]
        public override DatabaseUpgrader Upgrader => upgrader ??= new MySQLUpgrader(this);

        private static XmlSerializer ConnectionSerializer => connectionSerializer ??= new XmlSerializer(typeof(Connection));

        internal MySqlConnection CreateConnection()
        {
            var builder = new MySqlConnectionStringBuilder
            {
                Server = Server,
                Port = (uint)Port,
                Database = Database,
                UserID = UserName,
                Password = Password,
                ConnectionTimeout = 10
            };
            var connection = new MySqlConnection(builder.ConnectionString);
            connection.Open();
            return connection;
        }

        public override void Open()
        {
            IsReady = PingOnline();
        }

        public override bool PingOnline()
        {
            try
            {
                using MySqlConnection connection = CreateConnection();
                return connection.Ping();
            }
            catch (MySqlException ex)
            {
                LogManager.LogError($"Unable to reach the data source {Name} ({Server}:{Port}/{Database}): {ex.Message}");
                return false;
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
            using MySqlConnection connection = CreateConnection();
            using MySqlCommand command = new MySqlCommand("SELECT Data FROM Connections", connection);
            using MySqlDataReader reader = command.ExecuteReader();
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
            Execute("INSERT INTO Connections (ID, Name, ConnectionType, GroupName, Data, LastUpdate) VALUES (@id, @name, @type, @group, @data, @update) " +
                    "ON DUPLICATE KEY UPDATE Name = @name, ConnectionType = @type, GroupName = @group, Data = @data, LastUpdate = @update",
                ("@id", connection.IDString), ("@name", connection.Name), ("@type", (int)connection.ConnectionType), ("@group", connection.Group),
                ("@data", writer.ToString()), ("@update", DateTime.UtcNow.ToString("o")));
        }

        public override void DeleteConnection(Connection connection)
        {
            Execute("DELETE FROM Connections WHERE ID = @id", ("@id", connection.IDString));
        }

        public override DataSourceSettings LoadDataSourceSettings()
        {
            if (!CheckReady())
            {
                return new DataSourceSettings();
            }
            using MySqlConnection connection = CreateConnection();
            using MySqlCommand command = new MySqlCommand("SELECT Value FROM DatabaseInfo WHERE Name = 'DataSourceSettings'", connection);
            return DataSourceSettings.FromXml(command.ExecuteScalar() as string) ?? new DataSourceSettings();
        }

        protected override void StoreDataSourceSettings(DataSourceSettings settings)
        {
            Execute("INSERT INTO DatabaseInfo (Name, Value) VALUES ('DataSourceSettings', @value) ON DUPLICATE KEY UPDATE Value = @value",
                ("@value", settings.ToXml()));
        }

        private void Execute(string sql, params (string Name, object Value)[] parameters)
        {
            if (!CheckReady())
            {
                throw new InvalidOperationException($"The data source {Name} is not ready.");
            }
            using MySqlConnection connection = CreateConnection();
            using MySqlCommand command = new MySqlCommand(sql, connection);
            foreach ((string name, object value) in parameters)
            {
                command.Parameters.AddWithValue(name, value ?? DBNull.Value);
            }
            command.ExecuteNonQuery();
        }

        /// <summary>
        /// The schema steps, one a version; the database's version is kept in DatabaseInfo (none: version 0).
        /// </summary>
        private sealed class MySQLUpgrader : DatabaseUpgrader
        {
            private static readonly string[] steps =
            {
                "CREATE TABLE Connections (ID CHAR(36) PRIMARY KEY, Name VARCHAR(255) NOT NULL, ConnectionType INT NOT NULL, GroupName TEXT, Data LONGTEXT NOT NULL);" +
                "CREATE TABLE DatabaseInfo (Name VARCHAR(64) PRIMARY KEY, Value LONGTEXT);",
                "ALTER TABLE Connections ADD COLUMN LastUpdate VARCHAR(40);" +
                "CREATE INDEX IX_Connections_GroupName ON Connections (GroupName(255));"
            };

            private readonly MySQLConnectionDataSource dataSource;

            public MySQLUpgrader(MySQLConnectionDataSource dataSource)
            {
                this.dataSource = dataSource;
            }

            public override int CurrentVersion => steps.Length;

            public override int DatabaseVersion
            {
                get
                {
                    using MySqlConnection connection = dataSource.CreateConnection();
                    using var command = new MySqlCommand(
                        "SELECT COUNT(*) FROM information_schema.TABLES WHERE TABLE_SCHEMA = DATABASE() AND TABLE_NAME = 'DatabaseInfo'", connection);
                    if (Convert.ToInt32(command.ExecuteScalar()) == 0)
                    {
                        return 0;
                    }
                    command.CommandText = "SELECT Value FROM DatabaseInfo WHERE Name = 'Version'";
                    return Convert.ToInt32(command.ExecuteScalar() ?? 0);
                }
            }

            public override bool Upgrade()
            {
                try
                {
                    using MySqlConnection connection = dataSource.CreateConnection();
                    int version = DatabaseVersion;
                    for (; version < steps.Length; version++)
                    {
                        // MySQL commits each schema change by itself: the version is written after each step.
                        using var command = new MySqlCommand(steps[version], connection);
                        command.ExecuteNonQuery();
                        command.CommandText = "INSERT INTO DatabaseInfo (Name, Value) VALUES ('Version', @version) ON DUPLICATE KEY UPDATE Value = @version";
                        command.Parameters.AddWithValue("@version", (version + 1).ToString());
                        command.ExecuteNonQuery();
                    }
                    LogManager.LogInfo($"The database of {dataSource.Name} is at version {version}.");
                    return true;
                }
                catch (MySqlException ex)
                {
                    LogManager.LogError($"Unable to upgrade the database of {dataSource.Name}: {ex.Message}");
                    return false;
                }
            }
        }
    }
}
