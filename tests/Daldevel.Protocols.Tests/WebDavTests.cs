using System.Text;
using Xunit;

namespace Daldevel.Protocols.Tests;

// WebDavClient against apache2 with mod_dav and Basic authentication.
public sealed class WebDavTests(WebDavServer server) : IClassFixture<WebDavServer>
{
    private static async Task<WebDavResult> Done(WebDavClient client, nint id)
    {
        Assert.NotEqual(0, id);
        return await client.WaitTransferAsync(id).WaitAsync(TimeSpan.FromSeconds(60));
    }

    private static async Task<WebDavClient> Connected(WebDavClient client)
    {
        await client.ConnectAsync().WaitAsync(TimeSpan.FromSeconds(30));
        return client;
    }

    private string Remote(string relativePath) => Path.Combine(server.Root, relativePath);

    [Fact]
    public async Task ListsGetsPutsAndArranges()
    {
        server.Write("job/a.txt", "alpha");
        server.Write("job/tree/b.txt", "beta");
        server.Write("job/tree/sub/c d.txt", "gamma");
        var local = Directory.CreateTempSubdirectory("dlddav").FullName;
        using var client = await Connected(server.NewClient());

        var list = await Done(client, client.List("/job"));
        Assert.Equal(CompletionCode.SUCCESS, list.Result);
        Assert.Equal(2, list.List.Length);
        Assert.Contains(list.List, i => i.Name == "a.txt" && i.Size == 5 && !i.IsDirectory && i.LastModified.Year >= 2024);
        Assert.Contains(list.List, i => i.Name == "tree" && i.IsDirectory);

        var get = await Done(client, client.Download(["/job/a.txt", "/job/tree/"], local));
        Assert.Equal(CompletionCode.SUCCESS, get.Result);
        Assert.Equal("alpha", File.ReadAllText(Path.Combine(local, "a.txt")));
        Assert.Equal("gamma", File.ReadAllText(Path.Combine(local, "tree", "sub", "c d.txt")));
        var memory = new byte[4];
        Assert.Equal(CompletionCode.SUCCESS, (await Done(client, client.Download("/job/tree/b.txt", memory))).Result);
        Assert.Equal("beta", Encoding.ASCII.GetString(memory));

        Assert.Equal(CompletionCode.SUCCESS, (await Done(client, client.NewDir("/job/new"))).Result);
        Assert.Equal(CompletionCode.SUCCESS, (await Done(client, client.Upload([Path.Combine(local, "tree")], "/job/new"))).Result);
        Assert.Equal("gamma", File.ReadAllText(Remote("job/new/tree/sub/c d.txt")));
        Assert.Equal(CompletionCode.SUCCESS, (await Done(client, client.Upload(Encoding.ASCII.GetBytes("from memory"), "/job/m.txt"))).Result);
        Assert.Equal("from memory", File.ReadAllText(Remote("job/m.txt")));

        Assert.Equal(CompletionCode.SUCCESS, (await Done(client, client.NewDir("/job/copy"))).Result);
        Assert.Equal(CompletionCode.SUCCESS, (await Done(client, client.Copy(["/job/a.txt", "/job/tree/"], "/job/copy"))).Result);
        Assert.Equal("alpha", File.ReadAllText(Remote("job/copy/a.txt")));
        Assert.Equal("beta", File.ReadAllText(Remote("job/copy/tree/b.txt")));
        Assert.Equal(CompletionCode.SUCCESS, (await Done(client, client.Rename("/job/m.txt", "n.txt"))).Result);
        Assert.Equal(CompletionCode.SUCCESS, (await Done(client, client.NewDir("/job/moved"))).Result);
        Assert.Equal(CompletionCode.SUCCESS, (await Done(client, client.Move(["/job/n.txt", "/job/tree/"], "/job/moved"))).Result);
        Assert.True(File.Exists(Remote("job/moved/n.txt")));
        Assert.Equal("gamma", File.ReadAllText(Remote("job/moved/tree/sub/c d.txt")));
        Assert.False(Directory.Exists(Remote("job/tree")));

        Assert.Equal(CompletionCode.SUCCESS, (await Done(client, client.Delete("/job/new/", "/job/a.txt"))).Result);
        Assert.False(Directory.Exists(Remote("job/new")));
        Assert.False(File.Exists(Remote("job/a.txt")));
        client.Disconnect();
        Directory.Delete(local, true);
    }

    [Fact]
    public async Task ConflictsAreReportedAndResumed()
    {
        server.Write("conflict/same.txt", "old");
        server.Write("conflict/src/same.txt", "copied");
        var local = Directory.CreateTempSubdirectory("dlddav").FullName;
        File.WriteAllText(Path.Combine(local, "same.txt"), "new");
        using var client = await Connected(server.NewClient());

        var id = client.Upload([Path.Combine(local, "same.txt")], "/conflict", TransferMode.TRANSFER_MODE_DETECT_CONFLICTS);
        var detected = await Done(client, id);
        Assert.True(detected.IsResumable);
        Assert.Equal(CompletionCode.FAIL_FILE_DOES_EXIST, detected.Details[0].Result);
        Assert.Equal("old", File.ReadAllText(Remote("conflict/same.txt")));
        Assert.Equal(id, client.ResumeOverwriteAll(id));
        Assert.Equal(CompletionCode.SUCCESS, (await Done(client, id)).Result);
        Assert.Equal("new", File.ReadAllText(Remote("conflict/same.txt")));

        // Without a question answered, a copy onto a file refuses (412), then the rename does.
        var copy = await Done(client, client.Copy(["/conflict/src/same.txt"], "/conflict"));
        Assert.Equal(CompletionCode.FAIL_FILE_DOES_EXIST, copy.Details[0].Result);
        Assert.Equal("new", File.ReadAllText(Remote("conflict/same.txt")));
        client.FileExist += (_, _) => FileExistsResponse.FILE_EXISTS_OVERWRITE;
        Assert.Equal(CompletionCode.SUCCESS, (await Done(client, client.Rename("/conflict/src/same.txt", "../same.txt"))).Result);
        Assert.Equal("copied", File.ReadAllText(Remote("conflict/same.txt")));
        client.Disconnect();
        Directory.Delete(local, true);
    }

    [Fact]
    public async Task SkippedFilesAreLeftAloneAndFoldersGoWhole()
    {
        server.Write("skip/a.txt", "server");
        server.Write("skip/dir/b.txt", "beta");
        server.Write("skip/dir/sub/c.txt", "gamma");
        server.Write("skip/copy/dir/b.txt", "old");
        server.Write("skip/moved/dir/b.txt", "old");
        var local = Directory.CreateTempSubdirectory("dlddav").FullName;
        File.WriteAllText(Path.Combine(local, "a.txt"), "local");
        using var client = await Connected(server.NewClient());
        var detect = TransferMode.TRANSFER_MODE_DETECT_CONFLICTS;
        foreach (var start in new Func<nint>[] { () => client.Download(["/skip/a.txt"], local, detect),
            () => client.Upload([Path.Combine(local, "a.txt")], "/skip", detect),
            () => client.Copy(["/skip/dir/"], "/skip/copy", detect), () => client.Move(["/skip/dir/"], "/skip/moved", detect) })
        {
            var id = start();
            Assert.True((await Done(client, id)).IsResumable);
            Assert.Equal(id, client.ResumeSkipAll(id));
            Assert.Contains((await Done(client, id)).Details, d => d.Result == CompletionCode.FAIL_FILE_DOES_EXIST);
        }

        Assert.Equal("local", File.ReadAllText(Path.Combine(local, "a.txt")));
        Assert.Equal("server", File.ReadAllText(Remote("skip/a.txt")));
        Assert.Equal("old", File.ReadAllText(Remote("skip/copy/dir/b.txt")));
        Assert.Equal("gamma", File.ReadAllText(Remote("skip/copy/dir/sub/c.txt")));
        Assert.Equal("old", File.ReadAllText(Remote("skip/moved/dir/b.txt")));
        Assert.Equal("gamma", File.ReadAllText(Remote("skip/moved/dir/sub/c.txt")));
        Assert.Equal("beta", File.ReadAllText(Remote("skip/dir/b.txt")));
        Assert.False(Directory.Exists(Remote("skip/dir/sub")));
        client.Disconnect();
        Directory.Delete(local, true);
    }

    [Fact]
    public async Task ErrorsEndInResults()
    {
        using (var wrong = await Connected(server.NewClient("wrong")))
        {
            Assert.Equal(CompletionCode.FAIL_PERMISSION_DENIED, (await Done(wrong, wrong.List("/"))).Result);
            wrong.Disconnect();
        }

        using (var client = await Connected(server.NewClient()))
        {
            Assert.Equal(CompletionCode.FAIL_PATH_DOES_NOT_EXIST, (await Done(client, client.Download("/missing.txt", new byte[4]))).Result);
            Assert.Equal(CompletionCode.FAIL_PATH_DOES_NOT_EXIST, (await Done(client, client.List("/missing/"))).Result);
            client.Disconnect();
        }

        using var closed = server.NewClient();
        closed.Port = ProxyServers.FreePort();
        await Connected(closed);
        Assert.NotEqual(CompletionCode.SUCCESS, (await Done(closed, closed.List("/"))).Result);
        closed.Disconnect();
    }
}
