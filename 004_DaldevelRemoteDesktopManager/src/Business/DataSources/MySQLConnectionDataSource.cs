using System;
using System.ComponentModel;
using System.Data.Common;
using System.Xml.Serialization;
using Daldevel.RemoteDesktopManager.Managers;
using MySqlConnector;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    /// <summary>
    /// Entries kept in a MySQL database, one row an entry (its XML), the settings and the schema version in rows of their own.
    /// </summary>
    [Serializable]
    public class MySQLConnectionDataSource : DbConnectionDataSource
    {
        /// <summary>
        /// The schema steps, one a version; the database's version is kept in DatabaseInfo (none: version 0).
        /// </summary>
        private static readonly string[] steps =
        {
            "CREATE TABLE Connections (ID CHAR(36) PRIMARY KEY, Name VARCHAR(255) NOT NULL, ConnectionType INT NOT NULL, GroupName TEXT, Data LONGTEXT NOT NULL);" +
            "CREATE TABLE DatabaseInfo (Name VARCHAR(64) PRIMARY KEY, Value LONGTEXT);",
            "ALTER TABLE Connections ADD COLUMN LastUpdate VARCHAR(40);" +
            "CREATE INDEX IX_Connections_GroupName ON Connections (GroupName(255));"
        };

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

        protected override char ParameterPrefix => '@';

        protected override string[] SchemaSteps => steps;

        // MySQL commits each schema change by itself: the version is written after each step.
        protected override bool IsUpgradeTransactional => false;

        internal override DbConnection CreateConnection()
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
                using var connection = (MySqlConnection)CreateConnection();
                return connection.Ping();
            }
            catch (MySqlException ex)
            {
                LogManager.LogError($"Unable to reach the data source {Name} ({Server}:{Port}/{Database}): {ex.Message}");
                return false;
            }
        }

        protected override string OnDuplicateKey(string key) => "ON DUPLICATE KEY UPDATE";

        protected override int ReadDatabaseVersion(DbCommand command)
        {
            command.CommandText = "SELECT COUNT(*) FROM information_schema.TABLES WHERE TABLE_SCHEMA = DATABASE() AND TABLE_NAME = 'DatabaseInfo'";
            if (Convert.ToInt32(command.ExecuteScalar()) == 0)
            {
                return 0;
            }
            command.CommandText = "SELECT Value FROM DatabaseInfo WHERE Name = 'Version'";
            return Convert.ToInt32(command.ExecuteScalar() ?? 0);
        }

        protected override void ApplySchemaStep(DbCommand command, string step, int version)
        {
            command.CommandText = step;
            command.ExecuteNonQuery();
            command.CommandText = "INSERT INTO DatabaseInfo (Name, Value) VALUES ('Version', @version) ON DUPLICATE KEY UPDATE Value = @version";
            AddParameter(command, "@version", version.ToString());
            command.ExecuteNonQuery();
        }
    }
}
