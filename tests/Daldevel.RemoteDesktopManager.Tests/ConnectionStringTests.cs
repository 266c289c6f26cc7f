using Xunit;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Tests;

public class ConnectionStringTests
{
    [Fact]
    public void ASqlServerStringGivesAndTakesItsHostUserAndPassword()
    {
        Assert.Equal(new[] { ConnectionStringManager.DataProviderOracleDataProviderDisplayName, ConnectionStringManager.DataProviderOleDBDataProviderDisplayName },
            ConnectionStringManager.GetDataProvidersDisplayNamesFromDataSource(
                ConnectionStringManager.GetDataSourceTypeFromDisplayName(ConnectionStringManager.DataSourceOracleDataSourceDisplayName)));
        Assert.Equal(ConnectionStringDataProviderType.OdbcDataProvider,
            ConnectionStringManager.GetDataProviderTypeFromDisplayName(ConnectionStringManager.GetDataProviderDisplayNameFromType(ConnectionStringDataProviderType.OdbcDataProvider)));

        string connectionString = "Server=db1;Initial Catalog=Inventory;User ID=app;Password=old";
        Assert.Equal("db1", ConnectionStringManager.GetParamValueFromConnectionString(connectionString, ConnectionStringManager.HostParamNames));

        connectionString = ConnectionStringManager.UpdateConnectionStringToNewValue(connectionString, ConnectionStringManager.HostParamNames, "db2", ConnectionStringDataProviderType.SqlDataProvider);
        connectionString = ConnectionStringManager.UpdateConnectionStringToNewValue(connectionString, ConnectionStringManager.PasswordParamNames, "new", ConnectionStringDataProviderType.SqlDataProvider);
        connectionString = ConnectionStringManager.UpdateConnectionStringToNewValue(connectionString, ConnectionStringManager.UserIdParamNames, "", ConnectionStringDataProviderType.SqlDataProvider);

        Assert.Equal("db2", ConnectionStringManager.GetParamValueFromConnectionString(connectionString, ConnectionStringManager.HostParamNames));
        Assert.Equal("new", ConnectionStringManager.GetParamValueFromConnectionString(connectionString, ConnectionStringManager.PasswordParamNames));
        Assert.Equal("", ConnectionStringManager.GetParamValueFromConnectionString(connectionString, ConnectionStringManager.UserIdParamNames));
        Assert.Contains("Initial Catalog=Inventory", connectionString);

        // An empty string takes the new value under the provider's name for it.
        Assert.Equal("db3", ConnectionStringManager.GetParamValueFromConnectionString(
            ConnectionStringManager.UpdateConnectionStringToNewValue("", ConnectionStringManager.HostParamNames, "db3", ConnectionStringDataProviderType.SqlDataProvider),
            ConnectionStringManager.HostParamNames));
    }

    [Theory]
    [InlineData("Provider=OraOLEDB.Oracle;Host=ora1;User Id=scott;Password=tiger", ConnectionStringDataProviderType.OracleDataProvider, "ora1")]
    [InlineData("Provider=SQLOLEDB;Data Source=sql1;Uid=sa;Pwd=tiger", ConnectionStringDataProviderType.OleDBDataProvider, "sql1")]
    [InlineData("Driver={PostgreSQL Unicode};Server=pg1;UID=app;PWD=tiger", ConnectionStringDataProviderType.OdbcDataProvider, "pg1")]
    public void OtherProvidersStringsAreReadAndChangedNotWiped(string connectionString, ConnectionStringDataProviderType provider, string host)
    {
        Assert.Equal(host, ConnectionStringManager.GetParamValueFromConnectionString(connectionString, ConnectionStringManager.HostParamNames));
        Assert.Equal("tiger", ConnectionStringManager.GetParamValueFromConnectionString(connectionString, ConnectionStringManager.PasswordParamNames));

        string updated = ConnectionStringManager.UpdateConnectionStringToNewValue(connectionString, ConnectionStringManager.PasswordParamNames, "lion", provider);

        Assert.Equal("lion", ConnectionStringManager.GetParamValueFromConnectionString(updated, ConnectionStringManager.PasswordParamNames));
        Assert.Equal(host, ConnectionStringManager.GetParamValueFromConnectionString(updated, ConnectionStringManager.HostParamNames));
        Assert.Contains(connectionString.Split(';')[0].Split('=')[1], updated);
    }
}
