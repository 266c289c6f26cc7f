using Xunit;
using System.Xml.Linq;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Tests;

public class MigrationTests
{
    private static Connection WithLegacySubConnection(string name) => new Connection
    {
        Name = name,
        ConnectionType = ConnectionType.RDP,
        Group = "Servers",
        SubConnections = new[] { new Connection { Name = name + " console", ConnectionType = ConnectionType.SSH } }
    };

    private static XElement Xml(Connection connection)
    {
        var document = new XDocument();
        using (var writer = document.CreateWriter())
        {
            new System.Xml.Serialization.XmlSerializer(typeof(Connection)).Serialize(writer, connection);
        }
        return document.Root!;
    }

    [Fact]
    public void SubConnectionsKeptInsideEntriesAndTemplatesNameTheirParent()
    {
        using var settings = new Settings();
        var dataSource = new XmlConnectionDataSource { Name = "Old", FileName = Path.Combine(settings.Folder, "old.xml") };
        dataSource.SaveConnection(WithLegacySubConnection("host1"));
        ConnectionManager.SetDataSource(dataSource);
        ConnectionEngine engine = dataSource.Engine;

        Assert.True(MigrationConnectionManager.MigrateDataSource(engine));
        Assert.False(MigrationConnectionManager.MigrateDataSource(engine));
        ConnectionManager.SetDataSource(dataSource);
        Connection parent = dataSource.Engine.Connections.Single(c => c.Name == "host1");
        Assert.Null(parent.SubConnections);
        Connection child = Assert.Single(dataSource.Engine.FindSubConnections(parent));
        Assert.Equal(("host1 console", "Servers"), (child.Name, child.Group));

        // A template of an older version: migrated as the options are read, and the options are saved with it.
        File.WriteAllText(FileManager.OptionsFileName, new XElement("Option",
            new XElement("TemplateArray", Xml(WithLegacySubConnection("template")))).ToString());
        Connection template = Assert.Single(OptionManager.LoadOptions().Templates);
        Assert.Equal(template.IDString, template.SubConnections.Single().ParentID);
        Assert.Contains($"<ParentID>{template.IDString}</ParentID>", File.ReadAllText(FileManager.OptionsFileName));
    }
}
