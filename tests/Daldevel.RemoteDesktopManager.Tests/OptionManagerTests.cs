using Xunit;
using System.Xml.Linq;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Business.Options;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Tests;

public class OptionManagerTests
{
    private static XElement Saved()
    {
        OptionManager.SaveOptions(false);
        return XElement.Load(FileManager.OptionsFileName);
    }

    [Fact]
    public void OptionsSurviveASaveAndALoad()
    {
        using var settings = new Settings();
        Option options = OptionManager.Options;
        options.CheckForUpdateAtStartup = false;
        options.StartKeyAgentOnApplicationStart = true;
        options.TimeoutsXml = new List<TimeoutEntry> { new TimeoutEntry { MethodName = "Ping", Timeout = 5 } };
        OptionManager.SaveOptions(false);

        Option loaded = OptionManager.LoadOptions();

        Assert.NotSame(options, loaded);
        Assert.False(loaded.CheckForUpdateAtStartup);
        Assert.True(loaded.StartKeyAgentOnApplicationStart);
        Assert.Equal(5, loaded.Timeouts["Ping"]);
    }

    [Fact]
    public void LegacyDataSourcesAreReadSortedByNameAndNotWrittenBack()
    {
        using var settings = new Settings();
        File.WriteAllText(FileManager.OptionsFileName,
            "<Option><DataSources><SQLiteConnectionDataSource><Name>Second</Name></SQLiteConnectionDataSource>" +
            "<XmlConnectionDataSource><Name>First</Name></XmlConnectionDataSource></DataSources></Option>");

        Option loaded = OptionManager.LoadOptions();

        Assert.Equal(new[] { "First", "Second" }, loaded.DataSourcesLegacy.Select(d => d.Name));
        Assert.IsType<XmlConnectionDataSource>(loaded.DataSourcesLegacy[0]);
        Assert.IsType<SQLiteConnectionDataSource>(loaded.DataSourcesLegacy[1]);
        Assert.Equal(2, loaded.DataSourceList.Count);
        Assert.Null(Saved().Element("DataSources"));
    }

    [Fact]
    public void ShouldSerializeRulesWriteOnlyWhatDiffersFromTheDefaults()
    {
        using var settings = new Settings();
        Option options = OptionManager.Options;

        XElement xml = Saved();
        Assert.Null(xml.Element("LocalTerminalEnv"));
        Assert.Null(xml.Element("IgnoredKeyCombinations"));
        Assert.Null(xml.Element("CopyOptionParameters"));

        options.LocalTerminalEnv = new[] { new EnvironmentVariable("TERM", "vt100") };
        options.UseDefaultIgnoredKeyCombinations = false;
        options.IgnoredKeyCombinations = new[] { new IgnoredKeyCombination("Quit"), new IgnoredKeyCombination(12, 1u << 20) };
        options.CopyOptionParameters = new ConnectionCopyParameters { IncludeSubConnections = true };
        xml = Saved();

        Assert.Equal("vt100", xml.Element("LocalTerminalEnv")!.Element("EnvironmentVariable")!.Element("Value")!.Value);
        var combinations = xml.Element("IgnoredKeyCombinations")!.Elements().ToArray();
        Assert.Null(combinations[0].Element("KeyCode"));
        Assert.Equal("Quit", combinations[0].Element("ShortcutName")!.Value);
        Assert.Equal("12", combinations[1].Element("KeyCode")!.Value);
        Assert.Null(combinations[1].Element("ShortcutName"));
        Assert.NotNull(xml.Element("CopyOptionParameters"));

        Option loaded = OptionManager.LoadOptions();
        Assert.Equal("vt100", Assert.Single(loaded.LocalTerminalEnv).Value);
        Assert.Equal(IgnoredKeyCombinationMode.Shortcut, loaded.IgnoredKeyCombinations[0].Mode);
        Assert.True(loaded.CopyOptionParameters.IncludeSubConnections);
    }

    [Fact]
    public void TheSerialIsKeptObfuscatedAndStaysUnlicensed()
    {
        using var settings = new Settings();
        try
        {
            RegistrationManager.Serial = "ABCD-1234";
            Assert.Null(Saved().Element("Token"));

            RegistrationManager.LicenseDatasourceID = Guid.NewGuid();
            XElement xml = Saved();
            string token = xml.Element("Token")!.Value;
            Assert.DoesNotContain("ABCD-1234", token);

            RegistrationManager.Serial = null;
            OptionManager.LoadOptions();
            Assert.Equal("ABCD-1234", RegistrationManager.Serial);
            Assert.Null(RegistrationManager.GetJwtForSerial(RegistrationManager.Serial));
            Assert.True(RegistrationManager.IsTrial);
        }
        finally
        {
            RegistrationManager.Serial = null;
            RegistrationManager.LicenseDatasourceID = Guid.Empty;
        }
    }

    [Fact]
    public void ACorruptOptionsFileGivesTheDefaultsAndALoggedError()
    {
        using var settings = new Settings();
        File.WriteAllText(FileManager.OptionsFileName, "<Option><CheckForUpdateAtStartup>maybe</Check");

        Option loaded = OptionManager.LoadOptions();

        Assert.True(loaded.CheckForUpdateAtStartup);
        Assert.Contains("Unable to read the options", settings.Log);
    }
}
