using TeamPassManagement;
using TeamPassStandIn;
using Xunit;

namespace TeamPassManagement.Tests;

public sealed class StandInFixture : IDisposable
{
    public const string Key = "test-key";
    public TeamPassServer Server { get; } = new(Key);

    public StandInFixture()
    {
        Server.Start();
        TeamPassHelper.Uri = Server.Uri;
    }

    public void Dispose() => Server.Dispose();
}

// TeamPassHelper keeps one Uri and key per process, so every test runs in this one class.
public class TeamPassHelperTests : IClassFixture<StandInFixture>
{
    public TeamPassHelperTests(StandInFixture _) => TeamPassHelper.ApiKey = StandInFixture.Key;

    [Fact]
    public async Task FoldersAreAddedEditedListedAndDeleted()
    {
        var parent = await TeamPassHelper.AddFolder("Servers", "2", "0", "30", "0");
        // "???" encodes with a '/' in the standard alphabet.
        var child = await TeamPassHelper.AddFolder("Linux ???", "1", parent, "0", "0");
        Assert.NotEqual("", child);

        var info = await TeamPassHelper.GetFolderInformation(child);
        Assert.Equal(("Linux ???", "0", "0", parent, "Servers/Linux ???"), (info.Title, info.PersonalFolder, info.RenewalPeriod, info.ParentID, info.Path));

        Assert.Equal("folder updated", await TeamPassHelper.EditFolder(child, "Debian", "3", "90"));
        info = await TeamPassHelper.GetFolderInformation(child);
        Assert.Equal(("Debian", "90"), (info.Title, info.RenewalPeriod));

        Assert.Equal("user added", await TeamPassHelper.AddUser("alice", "Alice", "A", "pw", "a@example.org", "duty", true, null, false, false, false));
        var listed = (await TeamPassHelper.GetFolders("alice")).Single(f => f.ID == child);
        Assert.Equal(("Debian", "2", "R"), (listed.Title, listed.Level, listed.AccessType));

        Assert.Equal("OK", await TeamPassHelper.DeleteFolder(child));
        Assert.Null(await TeamPassHelper.GetFolderInformation(child));
        Assert.Equal("OK", await TeamPassHelper.DeleteTeamPassFolder([parent]));
    }

    [Fact]
    public async Task ItemsAreAddedReadEditedAndDeleted()
    {
        var folder = await TeamPassHelper.AddFolder("Web", "0", "0", "0", "0");
        var first = await TeamPassHelper.AddItem("Site ???", "p/w+?", "admin page", folder, "root", "r@example.org", "https://example.org", ["web", "prod"], true);
        var second = await TeamPassHelper.AddItem("Mail", "secret", "", folder, "postmaster", "", "", [], false);
        Assert.NotEqual("", first);

        var item = Assert.Single(await TeamPassHelper.GetItemInformation(first));
        Assert.Equal(("Site ???", "p/w+?", "admin page", "root", "r@example.org", "https://example.org", folder, "Web"),
            (item.Label, item.Password, item.Description, item.Login, item.Email, item.Url, item.FolderID, item.Path));
        Assert.Equal([first, second], (await TeamPassHelper.GetItemsInformation([first, second])).Select(i => i.ID));
        Assert.Equal([first, second], (await TeamPassHelper.GetItemsInFolder(folder)).Select(i => i.ID));

        Assert.Equal(first, await TeamPassHelper.EditItem(first, "Site", "new", "d", folder, "admin", "e", "u", [], false));
        Assert.Equal("new", (await TeamPassHelper.GetItemInformation(first)).Single().Password);

        await TeamPassHelper.DeleteItem(second);
        Assert.Equal([first], (await TeamPassHelper.GetItemsInFolder(folder)).Select(i => i.ID));

        Assert.Equal("user added", await TeamPassHelper.AddUser("bob", "Bob", "B", "pw", "b@example.org", "myself", false, ["1", "2"], false, true, true));
        Assert.Contains(await TeamPassHelper.GetUserItems("bob"), i => i.ID == first && i.Label == "Site");
        Assert.Contains(await TeamPassHelper.GetFolders("bob"), f => f.Title == "bob");
        // No roles at all: the fields after them keep their places.
        Assert.Equal("user added", await TeamPassHelper.AddUser("dave", "Dave", "D", "pw", "d@example.org", "duty", false, [], false, false, true));
        Assert.Contains(await TeamPassHelper.GetFolders("dave"), f => f.Title == "dave");
    }

    [Fact]
    public async Task FailedCallsGiveTheFailureResult()
    {
        Assert.Null(await TeamPassHelper.GetFolderInformation("9999"));
        Assert.Empty(await TeamPassHelper.GetItemInformation("9999"));
        Assert.Equal("NOK", await TeamPassHelper.DeleteFolder("9999"));
        Assert.Equal("", await TeamPassHelper.EditItem("9999", "l", "p", "d", "1", "", "", "", [], false));

        var folder = await TeamPassHelper.AddFolder("Kept", "0", "0", "0", "0");
        Assert.Equal("1", await TeamPassHelper.DeleteTeamPassFolder([folder, "9999"]));
        Assert.Equal("user added", await TeamPassHelper.AddUser("carol", "", "", "", "", "duty", false, null, false, false, false));
        Assert.Equal("", await TeamPassHelper.AddUser("carol", "", "", "", "", "duty", false, null, false, false, false));
        Assert.Empty(await TeamPassHelper.GetFolders("nobody"));

        TeamPassHelper.ApiKey = "wrong";
        Assert.Equal("", await TeamPassHelper.AddFolder("x", "0", "0", "0", "0"));
        Assert.Empty(await TeamPassHelper.GetFolders("bob"));
        Assert.Null(await TeamPassHelper.GetFolderInformation(folder));
    }

    [Fact]
    public void Base64PayloadIsUrlSafeAndRoundTrips()
    {
        var encoded = TeamPassHelper.Base64Encode("Linux ???;é");
        Assert.DoesNotContain('/', encoded);
        Assert.DoesNotContain('+', encoded);
        Assert.Equal("Linux ???;é", TeamPassHelper.Base64Decode(encoded));
    }
}
