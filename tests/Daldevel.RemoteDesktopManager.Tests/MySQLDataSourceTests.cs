using Xunit;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Managers;
using MySqlConnector;

namespace Daldevel.RemoteDesktopManager.Tests;

public class MySQLDataSourceTests
{
    [Fact]
    public void AMariaDbDatabaseIsUpgradedThenKeepsEntriesAndSettings()
    {
        using var settings = new Settings();
        using var server = new MariaDbServer();
        using (var connection = new MySqlConnection($"Server=127.0.0.1;Port={server.Port};User ID=root"))
        {
            connection.Open();
            new MySqlCommand("CREATE DATABASE rdm", connection).ExecuteNonQuery();
        }
        MariaDBConnectionDataSource Source() => new MariaDBConnectionDataSource { Name = "Team", Server = "127.0.0.1", Port = server.Port, Database = "rdm", UserName = "root" };

        MariaDBConnectionDataSource dataSource = Source();
        ConnectionManager.SetDataSource(dataSource);
        Assert.True(dataSource.IsReady);
        Assert.True(DataSourceManager.IsDatabaseUpgradeRequired(dataSource));
        Assert.True(DataSourceManager.UpgradeDatabase(dataSource.Engine));
        Assert.False(DataSourceManager.IsDatabaseUpgradeRequired(dataSource));

        ConnectionManager.SaveConnection(dataSource.Engine, new Connection { Name = "o'brien's host", ConnectionType = ConnectionType.SSH, Url = "host1:2222" });
        DataSourceManager.SaveDataSourceSettings(dataSource.Engine, new DataSourceSettings { DBID = "TEAM" });

        ConnectionManager.SetDataSource(Source());
        ConnectionEngine engine = EngineCurrencyManager.CurrentEngine;
        Connection entry = Assert.Single(engine.Connections);
        Assert.Equal(("o'brien's host", 2222), (entry.Name, ConnectionTypeManager.GetHostPort(engine, entry)));
        Assert.Equal("TEAM", engine.DataSourceSettings.DBID);

        server.Dispose();
        Assert.False(DataSourceManager.IsDataSourceOnline(engine.DataSource));
    }
}
