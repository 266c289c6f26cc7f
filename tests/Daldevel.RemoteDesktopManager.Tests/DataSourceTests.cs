using Xunit;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Services;

namespace Daldevel.RemoteDesktopManager.Tests;

public class DataSourceTests
{
    private static SQLiteConnectionDataSource SQLite(Settings settings, string name) =>
        new SQLiteConnectionDataSource { Name = name, Database = Path.Combine(settings.Folder, name + ".db") };

    [Fact]
    public void DataSourcesAreKeptFoundAndSelectedWithTheirChangeEvents()
    {
        using var settings = new Settings();
        SQLiteConnectionDataSource alpha = SQLite(settings, "Alpha");
        alpha.DBID = "DB-ALPHA";
        var beta = new XmlConnectionDataSource { Name = "Beta", FileName = Path.Combine(settings.Folder, "beta.xml"), IsDefault = true };
        OptionManager.OptionSensitive.AddDataSource(alpha);
        OptionManager.OptionSensitive.AddDataSource(beta);
        OptionManager.SaveOptionsSensitive();
        Assert.DoesNotContain("Alpha.db", File.ReadAllText(FileManager.OptionsFileName));

        OptionManager.LoadOptions();
        Assert.Equal(new[] { "Alpha", "Beta" }, DataSourceManager.DataSources.Select(d => d.Name));
        Assert.Equal("Beta", DataSourceManager.GetDefaultDataSource().Name);
        Assert.IsType<SQLiteConnectionDataSource>(DataSourceManager.FindDataSource(alpha.IDString));
        Assert.Equal("Alpha", DataSourceManager.FindDataSource(alpha.ID).Name);
        Assert.Equal("Alpha", DataSourceManager.FindDataSourceByDBID("db-alpha").Name);
        Assert.Null(DataSourceManager.FindDataSource(Guid.NewGuid()));

        var events = new List<string>();
        IDataSourceService.DataSourceChangingEventHandler changing = (sender, e) => events.Add($"changing {e.CurrentDataSource?.Name}>{e.NewDataSource.Name}");
        IDataSourceService.DataSourceChangedEventHandler changed = (sender, e) => events.Add($"changed {e.DataSource.Name}");
        DataSourceManager.DataSourceChanging += changing;
        DataSourceManager.DataSourceChanged += changed;
        try
        {
            int resets = SyncTypeManager.ResetCount;
            Assert.True(DataSourceManager.SelectDataSource(alpha.ID));
            Assert.False(DataSourceManager.SelectDataSource(Guid.NewGuid()));

            Assert.Equal(new[] { "changing >Alpha", "changed Alpha" }, events);
            Assert.True(DataSourceManager.FindDataSource(alpha.ID).IsCurrent());
            Assert.True(DataSourceManager.IsSQLite);
            Assert.Equal(resets + 1, SyncTypeManager.ResetCount);
            Assert.Equal(alpha.ID, RegistrationManager.LicenseDatasourceID);
        }
        finally
        {
            DataSourceManager.DataSourceChanging -= changing;
            DataSourceManager.DataSourceChanged -= changed;
        }

        // The selected data source becomes the one opened at the next start.
        OptionManager.LoadOptions();
        Assert.Equal("Alpha", DataSourceManager.GetDefaultDataSource().Name);
    }

    [Fact]
    public void DataSourcesOfOlderOptionsAreKeptByTheNextSave()
    {
        using var settings = new Settings();
        File.WriteAllText(FileManager.OptionsFileName,
            "<Option><DataSources><XmlConnectionDataSource><Name>Old</Name><IsDefault>true</IsDefault></XmlConnectionDataSource></DataSources></Option>");
        OptionManager.LoadOptions();
        Assert.Equal("Old", DataSourceManager.GetDefaultDataSource().Name);

        OptionManager.SaveOptions(false);
        OptionManager.LoadOptions();

        Assert.Equal("Old", Assert.Single(DataSourceManager.DataSources).Name);
    }

    [Fact]
    public void ASQLiteDatabaseIsUpgradedThenKeepsEntriesAndSettings()
    {
        using var settings = new Settings();
        SQLiteConnectionDataSource dataSource = SQLite(settings, "Local");
        ConnectionManager.SetDataSource(dataSource);
        ConnectionEngine engine = dataSource.Engine;

        Assert.True(DataSourceManager.IsDatabaseUpgradeRequired(dataSource));
        Assert.Equal(2, dataSource.Upgrader.UpgradeActionCount);
        Assert.True(DataSourceManager.UpgradeDatabase(engine));
        Assert.False(DataSourceManager.IsDatabaseUpgradeRequired(dataSource));
        Assert.True(DataSourceManager.IsDataSourceOnline(dataSource));

        ConnectionManager.SaveConnection(engine, new Connection { Name = "o'brien's host", ConnectionType = ConnectionType.RDP, Url = "host1", Group = "Servers" });
        DataSourceManager.SaveDataSourceSettings(engine, new DataSourceSettings { SystemMessage = "Maintenance tonight" });

        ConnectionManager.SetDataSource(SQLite(settings, "Local"));
        engine = EngineCurrencyManager.CurrentEngine;
        Assert.Equal("host1", ConnectionTypeManager.GetHost(engine, Assert.Single(engine.Connections)));
        Assert.Equal("Maintenance tonight", engine.DataSourceSettings.SystemMessage);
    }

    [Fact]
    public void SettingsAndPoliciesOfTheDataSourceApply()
    {
        using var settings = new Settings();
        var dataSource = new XmlConnectionDataSource { Name = "Team", FileName = Path.Combine(settings.Folder, "team.xml") };
        ConnectionManager.SetDataSource(dataSource);
        ConnectionEngine engine = dataSource.Engine;
        DataSourceManager.SaveDataSourceSettings(engine, new DataSourceSettings
        {
            DBID = "TEAM-DB", DisableAutoUpdateMac = true, DisableStackTrace = true, HideRegistration = true, SystemMessage = "Maintenance tonight"
        });

        Assert.True(DataSourceManager.ApplyPolicies(engine, engine.DataSourceSettings));
        DataSourceManager.ProcessDataSourceSettingsPolicies(engine, true);
        DataSourceManager.ProcessDataSourceSystemMessage(engine);
        DataSourceManager.ProcessDataSourceSystemMessage(engine);

        Assert.Equal("TEAM-DB", dataSource.DBID);
        Assert.False(OptionManager.Options.UseDefaultRegistration);
        Assert.Equal(1, settings.Log.Split("Maintenance tonight").Length - 1);
        var saved = OptionManager.LoadOptions();
        Assert.False(saved.CheckForUpdateAtStartup);
        Assert.True(saved.DisableAutoUpdate);
        Assert.True(saved.DisableStackTrace);

        // An authenticator can't be configured without a window: the policy keeps the data source from loading.
        Assert.False(DataSourceManager.ApplyPolicies(engine, new DataSourceSettings { ForceApplicationGoogleAuthentification = true }));
    }

    [Fact]
    public void DuplicateIdsAreRenewedAndServerDataSourcesReportThemselvesUnavailable()
    {
        using var settings = new Settings();
        var first = new HubConnectionDataSource { Name = "Hub", Server = "hub.example.org" };
        var second = new SQLServerConnectionDataSource { Name = "Sql", ID = first.ID };
        var third = SQLite(settings, "Third");
        Guid firstId = first.ID;
        Guid thirdId = third.ID;
        DataSourceManager.MigrateDataSources(new BaseConnectionDataSource[] { first, second });
        DataSourceManager.MigrateDataSources(new BaseConnectionDataSource[] { third });
        Assert.NotEqual(first.ID, second.ID);
        // Only the later holder of a duplicate ID gets a new one.
        Assert.Equal(firstId, first.ID);
        Assert.Equal(thirdId, third.ID);

        ConnectionManager.SetDataSource(first);
        Assert.False(first.IsReady);
        Assert.False(DataSourceManager.IsDataSourceOnline(first));
        Assert.Throws<InvalidOperationException>(() => ConnectionManager.SaveConnection(first.Engine, new Connection { Name = "x" }));
        Assert.Contains("is not available on this machine", settings.Log);
    }
}
