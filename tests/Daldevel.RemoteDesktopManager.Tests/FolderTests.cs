using Xunit;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Tests;

public class FolderTests
{
    // An XML data source in the settings folder holding Servers, Servers\Linux (web1), Servers\Windows (dc1) and Archive.
    private static XmlConnectionDataSource Open(Settings settings)
    {
        XmlConnectionDataSource dataSource = settings.OpenDataSource("Folders");
        ConnectionEngine engine = dataSource.Engine;
        foreach (string folder in new[] { "Servers", @"Servers\Linux", @"Servers\Windows", "Archive" })
        {
            ConnectionManager.SaveConnection(engine, ConnectionManager.CreateGroupConnection(engine, folder));
        }
        ConnectionManager.SaveConnection(engine, new Connection { Name = "web1", ConnectionType = ConnectionType.SSH, Group = @"Servers\Linux" });
        ConnectionManager.SaveConnection(engine, new Connection { Name = "dc1", ConnectionType = ConnectionType.RDP, Group = @"Servers\Windows" });
        return dataSource;
    }

    private static Connection Entry(ConnectionEngine engine, string name) => engine.Connections.Single(c => c.Name == name);

    [Fact]
    public void PathsSplitJoinAndReplace()
    {
        Assert.Equal(new[] { "a", "b", "c" }, GroupConnectionManager.SplitGroup(@"a\b\c\"));
        Assert.Equal(new[] { "a", "c" }, GroupConnectionManager.SplitGroup(@"a\\c", true));
        Assert.Equal(new[] { "a", @"a\b", @"a\b\c" }, Connection.SplitGroup(@"a\b\c"));
        Assert.Equal(@"a\b", GroupConnectionManager.ConcatGroups("a", "b"));
        Assert.Equal("a", GroupConnectionManager.TrimLastGroup(@"a\b\"));
        Assert.Equal("", GroupConnectionManager.TrimLastGroup("a"));
        Assert.Equal("a;b", GroupConnectionManager.ToGroup(new[] { "b", "a" }));

        var entry = new Connection { Group = @"Old\x;Other;Older" };
        GroupConnectionManager.ReplaceStartGroup(entry, "Old", "New");
        Assert.Equal(@"New\x;Older;Other", entry.Group);
    }

    [Fact]
    public void FoldersAndEntriesMoveAndCopyBetweenFolders()
    {
        using var settings = new Settings();
        XmlConnectionDataSource dataSource = Open(settings);
        ConnectionEngine engine = dataSource.Engine;
        Guid linuxId = engine.FindConnectionGroup(@"Servers\Linux", true).ID;
        Connection dc1 = Entry(engine, "dc1");

        GroupConnectionManager.MoveConnections(dataSource, null, "Archive", Array.Empty<Connection>(), new[] { @"Servers\Linux" });
        GroupConnectionManager.MoveConnections(dataSource, null, "Archive", new[] { dc1 }, Array.Empty<string>(), copy: true);
        GroupConnectionManager.MoveConnections(dataSource, null, "Archive", new[] { dc1 }, Array.Empty<string>(), copy: true);

        // What the data source file holds, read again.
        ConnectionManager.SetDataSource(dataSource);
        engine = dataSource.Engine;
        Connection linux = engine.FindConnection(linuxId);
        Assert.Equal(@"Archive\Linux", linux.Group);
        Assert.Equal(@"Archive\Linux", Entry(engine, "web1").Group);
        Assert.Null(engine.FindConnectionGroup(@"Servers\Linux", true));
        Assert.Equal(@"Servers\Windows", engine.FindConnection(dc1.ID).Group);
        Assert.Equal(new[] { "dc1", "dc1 - Copy" }, engine.FindConnectionsInGroup("Archive").Where(c => c.ConnectionType == ConnectionType.RDP).Select(c => c.Name).OrderBy(n => n));
        Assert.Equal(new[] { "Archive", "Servers", @"Archive\Linux", @"Servers\Windows" },
            GroupConnectionManager.GetConnectionGroupList(engine, engine.Connections).Select(c => c.Group));
    }

    [Fact]
    public void AFolderIsNotMovedIntoItsOwnSubfolder()
    {
        using var settings = new Settings();
        XmlConnectionDataSource dataSource = Open(settings);
        ConnectionEngine engine = dataSource.Engine;

        GroupConnectionManager.MoveConnections(dataSource, null, @"Servers\Linux", Array.Empty<Connection>(), new[] { "Servers", "Archive" });

        Assert.Contains("You cannot move a parent folder to its child folder.", settings.Log);
        Assert.Equal("Servers", engine.FindConnectionGroup("Servers", true).Group);
        Assert.Equal(@"Servers\Linux", Entry(engine, "web1").Group);
        // The other folder of the selection still moves.
        Assert.NotNull(engine.FindConnectionGroup(@"Servers\Linux\Archive", true));
    }
}
