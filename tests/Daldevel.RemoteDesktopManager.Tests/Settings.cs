using Xunit;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Managers;
using Foundation;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Daldevel.RemoteDesktopManager.Tests;

// A settings folder of its own for each test: the managers and the user defaults are static.
public sealed class Settings : IDisposable
{
    public Settings()
    {
        Directory.CreateDirectory(Folder);
        FileManager.SettingsDirectory = Folder;
        Environment.SetEnvironmentVariable(FileManager.SettingsDirectoryVariable, Folder);
        NSUserDefaults.ResetStandardUserDefaults();
        OptionManager.LoadOptions();
    }

    /// <summary>An XML data source in this folder, made the current one.</summary>
    internal XmlConnectionDataSource OpenDataSource(string name)
    {
        var dataSource = new XmlConnectionDataSource { Name = name, FileName = Path.Combine(Folder, "entries.xml") };
        OptionManager.OptionSensitive.AddDataSource(dataSource);
        ConnectionManager.SetDataSource(dataSource);
        return dataSource;
    }

    public string Folder { get; } = Path.Combine(Path.GetTempPath(), "rdm-tests-" + Guid.NewGuid().ToString("N"));

    public string Log => File.Exists(FileManager.LogFileName) ? File.ReadAllText(FileManager.LogFileName) : "";

    public void Dispose()
    {
        // A data source opened by a test is no longer current, nor the licence's data source.
        EngineCurrencyManager.SetCurrentEngine(null);
        RegistrationManager.LicenseDatasourceID = Guid.Empty;
        FileManager.SettingsDirectory = null;
        Environment.SetEnvironmentVariable(FileManager.SettingsDirectoryVariable, null);
        NSUserDefaults.ResetStandardUserDefaults();
        Directory.Delete(Folder, true);
    }
}
