using System;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Xml.Serialization;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    /// <summary>
    /// Entries kept in a database, one row an entry (its XML), the settings in a row of their own. The provider gives the
    /// connection, the schema steps, how an existing row is updated and where the schema version is kept.
    /// </summary>
    [Serializable]
    public abstract class DbConnectionDataSource : BaseConnectionDataSource
    {
        private static XmlSerializer connectionSerializer;
        private DbUpgrader upgrader;

        [XmlIgnore]
        public override DatabaseUpgrader Upgrader => upgrader ??= new DbUpgrader(this);

        private static XmlSerializer ConnectionSerializer => connectionSerializer ??= new XmlSerializer(typeof(Connection));

        /// <summary>
        /// How the provider's SQL names a parameter.
        /// </summary>
        protected abstract char ParameterPrefix { get; }

        /// <summary>
        /// The schema steps, one a version.
        /// </summary>
        protected abstract string[] SchemaSteps { get; }

        /// <summary>
        /// Whether the steps of an upgrade run in one transaction.
        /// </summary>
        protected virtual bool IsUpgradeTransactional => true;

        internal abstract DbConnection CreateConnection();

        /// <summary>
        /// What follows an INSERT so that the row whose key exists already is updated instead.
        /// </summary>
        protected abstract string OnDuplicateKey(string key);

        protected abstract int ReadDatabaseVersion(DbCommand command);

        /// <summary>
        /// Runs a schema step and records the version that it brings the database to.
        /// </summary>
        protected abstract void ApplySchemaStep(DbCommand command, string step, int version);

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
            using DbConnection connection = CreateConnection();
            using DbCommand command = connection.CreateCommand();
            command.CommandText = "SELECT Data FROM Connections";
            using DbDataReader reader = command.ExecuteReader();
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
            char p = ParameterPrefix;
            Execute($"INSERT INTO Connections (ID, Name, ConnectionType, GroupName, Data, LastUpdate) VALUES ({p}id, {p}name, {p}type, {p}group, {p}data, {p}update) " +
                    $"{OnDuplicateKey("ID")} Name = {p}name, ConnectionType = {p}type, GroupName = {p}group, Data = {p}data, LastUpdate = {p}update",
                ("id", connection.IDString), ("name", connection.Name), ("type", (int)connection.ConnectionType), ("group", connection.Group),
                ("data", writer.ToString()), ("update", DateTime.UtcNow.ToString("o")));
        }

        public override void DeleteConnection(Connection connection)
        {
            Execute($"DELETE FROM Connections WHERE ID = {ParameterPrefix}id", ("id", connection.IDString));
        }

        public override DataSourceSettings LoadDataSourceSettings()
        {
            if (!CheckReady())
            {
                return new DataSourceSettings();
            }
            using DbConnection connection = CreateConnection();
            using DbCommand command = connection.CreateCommand();
            command.CommandText = "SELECT Value FROM DatabaseInfo WHERE Name = 'DataSourceSettings'";
            return DataSourceSettings.FromXml(command.ExecuteScalar() as string) ?? new DataSourceSettings();
        }

        protected override void StoreDataSourceSettings(DataSourceSettings settings)
        {
            char p = ParameterPrefix;
            Execute($"INSERT INTO DatabaseInfo (Name, Value) VALUES ('DataSourceSettings', {p}value) {OnDuplicateKey("Name")} Value = {p}value",
                ("value", settings.ToXml()));
        }

        private void Execute(string sql, params (string Name, object Value)[] parameters)
        {
            if (!CheckReady())
            {
                throw new InvalidOperationException($"The data source {Name} is not ready.");
            }
            using DbConnection connection = CreateConnection();
            using DbCommand command = connection.CreateCommand();
            command.CommandText = sql;
            foreach ((string name, object value) in parameters)
            {
                AddParameter(command, ParameterPrefix + name, value);
            }
            command.ExecuteNonQuery();
        }

        protected static void AddParameter(DbCommand command, string name, object value)
        {
            DbParameter parameter = command.CreateParameter();
            parameter.ParameterName = name;
            parameter.Value = value ?? DBNull.Value;
            command.Parameters.Add(parameter);
        }

        /// <summary>
        /// Runs the provider's schema steps from the database's version on.
        /// </summary>
        private sealed class DbUpgrader : DatabaseUpgrader
        {
            private readonly DbConnectionDataSource dataSource;

            public DbUpgrader(DbConnectionDataSource dataSource)
            {
                this.dataSource = dataSource;
            }

            public override int CurrentVersion => dataSource.SchemaSteps.Length;

            public override int DatabaseVersion
            {
                get
                {
                    using DbConnection connection = dataSource.CreateConnection();
                    using DbCommand command = connection.CreateCommand();
                    return dataSource.ReadDatabaseVersion(command);
                }
            }

            public override bool Upgrade()
            {
                try
                {
                    string[] steps = dataSource.SchemaSteps;
                    using DbConnection connection = dataSource.CreateConnection();
                    int version = DatabaseVersion;
                    using DbTransaction transaction = dataSource.IsUpgradeTransactional ? connection.BeginTransaction() : null;
                    for (; version < steps.Length; version++)
                    {
                        using DbCommand command = connection.CreateCommand();
                        command.Transaction = transaction;
                        dataSource.ApplySchemaStep(command, steps[version], version + 1);
                    }
                    transaction?.Commit();
                    LogManager.LogInfo($"The database of {dataSource.Name} is at version {version}.");
                    return true;
                }
                catch (DbException ex)
                {
                    LogManager.LogError($"Unable to upgrade the database of {dataSource.Name}: {ex.Message}");
                    return false;
                }
            }
        }
    }
}
