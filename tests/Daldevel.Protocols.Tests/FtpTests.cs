using System.Text;
using Xunit;

namespace Daldevel.Protocols.Tests;

// FtpClient against vsftpd: transfers over FTP and FTPS, conflicts, resuming, proxies and the error paths. In the "ssh"
// collection for its proxy servers.
[Collection("ssh")]
public sealed class FtpTests(FtpServer server, ProxyServers proxies) : IClassFixture<FtpServer>
{
    private static async Task<T> Done<T>(TransferClient<T> client, nint id) where T : TransferResult
    {
        Assert.NotEqual(0, id);
        return await client.WaitTransferAsync(id).WaitAsync(TimeSpan.FromSeconds(60));
    }

    private static async Task<FtpClient> Connected(FtpClient client)
    {
        await client.ConnectAsync().WaitAsync(TimeSpan.FromSeconds(60));
        Assert.Equal(ConnectionState.Connected, client.State);
        return client;
    }

    private string Remote(string relativePath) => Path.Combine(server.Root, relativePath);

    [Fact]
    public async Task ListsDownloadsUploadsAndArranges()
    {
        server.Write("job/a.txt", "alpha");
        server.Write("job/tree/b.txt", "beta");
        server.Write("job/tree/sub/c.txt", "gamma");
        File.CreateSymbolicLink(Remote("job/link.txt"), "a.txt");
        var local = Directory.CreateTempSubdirectory("dldftp").FullName;
        using var client = await Connected(server.NewClient());
        Assert.Equal(server.Root, client.HomeDir);

        var list = await Done(client, client.List("job"));
        Assert.Equal(CompletionCode.SUCCESS, list.Result);
        Assert.Contains(list.List, i => i.Name == "a.txt" && i.Size == 5 && !i.IsDirectory);
        Assert.Contains(list.List, i => i.Name == "tree" && i.IsDirectory);
        Assert.Contains(list.List, i => i.Name == "link.txt");

        var get = await Done(client, client.Download([$"{server.Root}/job/a.txt", $"{server.Root}/job/tree"], local));
        Assert.Equal(CompletionCode.SUCCESS, get.Result);
        Assert.Equal("alpha", File.ReadAllText(Path.Combine(local, "a.txt")));
        Assert.Equal("gamma", File.ReadAllText(Path.Combine(local, "tree", "sub", "c.txt")));

        var memory = new byte[4];
        Assert.Equal(CompletionCode.SUCCESS, (await Done(client, client.Download($"{server.Root}/job/tree/b.txt", memory))).Result);
        Assert.Equal("beta", Encoding.ASCII.GetString(memory));

        Assert.Equal(CompletionCode.SUCCESS, (await Done(client, client.NewDir($"{server.Root}/job/new"))).Result);
        Assert.Equal(CompletionCode.SUCCESS, (await Done(client, client.Upload([Path.Combine(local, "tree")], $"{server.Root}/job/new"))).Result);
        Assert.Equal("gamma", File.ReadAllText(Remote("job/new/tree/sub/c.txt")));
        Assert.Equal(CompletionCode.SUCCESS, (await Done(client, client.Upload(Encoding.ASCII.GetBytes("from memory"), $"{server.Root}/job/m.txt"))).Result);
        Assert.Equal("from memory", File.ReadAllText(Remote("job/m.txt")));

        Assert.Equal(CompletionCode.SUCCESS, (await Done(client, client.Rename($"{server.Root}/job/m.txt", "n.txt"))).Result);
        Assert.True(File.Exists(Remote("job/n.txt")));
        Assert.Equal(CompletionCode.SUCCESS, (await Done(client, client.Move([$"{server.Root}/job/n.txt", $"{server.Root}/job/tree"], $"{server.Root}/job/new"))).Result);
        Assert.Equal("beta", File.ReadAllText(Remote("job/new/tree/b.txt")));
        Assert.True(File.Exists(Remote("job/new/n.txt")));
        Assert.False(Directory.Exists(Remote("job/tree")));

        Assert.Equal(CompletionCode.SUCCESS, (await Done(client, client.Delete($"{server.Root}/job/new"))).Result);
        Assert.False(Directory.Exists(Remote("job/new")));
        client.Disconnect();
        Directory.Delete(local, true);
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public async Task TlsRemembersTheCertificate(bool implicitTls)
    {
        File.Delete(server.KnownHosts);
        server.Write("tls.txt", "secret data");
        var asked = 0;
        using (var first = server.NewClient(tls: true, implicitTls))
        {
            first.SslCertificateVerify += (_, _, _) =>
            {
                asked++;
                return SslCertificateVerifyResponse.SSL_CERTIFICATE_REMEMBER;
            };
            await Connected(first);
            var memory = new byte[11];
            Assert.Equal(CompletionCode.SUCCESS, (await Done(first, first.Download($"{server.Root}/tls.txt", memory))).Result);
            Assert.Equal("secret data", Encoding.ASCII.GetString(memory));
            first.Disconnect();
        }

        Assert.True(asked > 0);
        Assert.StartsWith("127.0.0.1 ", File.ReadAllText(server.KnownHosts));

        // Known now: no question, and the default answer (refuse) is not needed.
        using var second = await Connected(server.NewClient(tls: true, implicitTls));
        Assert.Equal(CompletionCode.SUCCESS, (await Done(second, second.Upload(Encoding.ASCII.GetBytes("up"), $"{server.Root}/tls-up.txt"))).Result);
        Assert.Equal("up", File.ReadAllText(Remote("tls-up.txt")));
        second.Disconnect();
    }

    // A blank line in the list of known certificates: the unknown certificate is still put to the user.
    [Fact]
    public async Task TlsKnownListWithABlankLineStillAsks()
    {
        File.WriteAllText(server.KnownHosts, "\n");
        var asked = 0;
        using var client = server.NewClient(tls: true);
        client.SslCertificateVerify += (_, _, _) =>
        {
            asked++;
            return SslCertificateVerifyResponse.SSL_CERTIFICATE_ONE_TIME;
        };
        await Connected(client);
        Assert.True(asked > 0);
        client.Disconnect();
    }

    [Fact]
    public async Task ConflictsAreReportedAndResumed()
    {
        server.Write("conflict/same.txt", "old");
        var local = Directory.CreateTempSubdirectory("dldftp").FullName;
        File.WriteAllText(Path.Combine(local, "same.txt"), "new");
        File.WriteAllText(Path.Combine(local, "other.txt"), "other");
        using var client = await Connected(server.NewClient());

        var id = client.Upload([Path.Combine(local, "same.txt"), Path.Combine(local, "other.txt")], $"{server.Root}/conflict", TransferMode.TRANSFER_MODE_DETECT_CONFLICTS);
        var detected = await Done(client, id);
        Assert.True(detected.IsResumable);
        Assert.Contains(detected.Details, d => d.Name.EndsWith("same.txt") && d.Result == CompletionCode.FAIL_FILE_DOES_EXIST);
        Assert.Contains(detected.Details, d => d.Name.EndsWith("other.txt") && d.Result == CompletionCode.SUCCESS);
        Assert.Equal("old", File.ReadAllText(Remote("conflict/same.txt")));

        Assert.Equal(id, client.ResumeOverwriteAll(id));
        Assert.Equal(CompletionCode.SUCCESS, (await Done(client, id)).Result);
        Assert.Equal("new", File.ReadAllText(Remote("conflict/same.txt")));
        Assert.Equal("other", File.ReadAllText(Remote("conflict/other.txt")));

        // A paused download goes on where it stopped (REST) once unpaused.
        var big = new string('x', 3_000_000) + "end";
        server.Write("conflict/big.txt", big);
        var memory = new byte[big.Length];
        var paused = client.Download($"{server.Root}/conflict/big.txt", memory);
        client.PauseTransfer(paused);
        await Task.Delay(1500);
        Assert.True(client.PeekTransferProgress(paused)!.Progress < big.Length);
        client.UnpauseTransfer(paused);
        Assert.Equal(CompletionCode.SUCCESS, (await Done(client, paused)).Result);
        Assert.Equal(big, Encoding.ASCII.GetString(memory));
        Assert.Contains("REST", File.ReadAllText(Path.Combine(server.Folder, "explicit.log")));
        client.Disconnect();
        Directory.Delete(local, true);
    }

    [Fact]
    public async Task SkippedFilesAreLeftAlone()
    {
        server.Write("skip/a.txt", "server");
        server.Write("skip/m/a.txt", "moved");
        server.Write("skip/m/c.txt", "moved too");
        var local = Directory.CreateTempSubdirectory("dldftp").FullName;
        File.WriteAllText(Path.Combine(local, "a.txt"), "local");
        using var client = await Connected(server.NewClient());
        var detect = TransferMode.TRANSFER_MODE_DETECT_CONFLICTS;
        foreach (var start in new Func<nint>[] { () => client.Download([$"{server.Root}/skip/a.txt"], local, detect),
            () => client.Upload([Path.Combine(local, "a.txt")], $"{server.Root}/skip", detect),
            () => client.Move([$"{server.Root}/skip/m/a.txt", $"{server.Root}/skip/m/c.txt"], $"{server.Root}/skip", detect) })
        {
            var id = start();
            Assert.True((await Done(client, id)).IsResumable);
            Assert.Equal(id, client.ResumeSkipAll(id));
            Assert.Equal(CompletionCode.FAIL_FILE_DOES_EXIST, (await Done(client, id)).Details[0].Result);
        }

        Assert.Equal("local", File.ReadAllText(Path.Combine(local, "a.txt")));
        Assert.Equal("server", File.ReadAllText(Remote("skip/a.txt")));
        Assert.Equal("moved", File.ReadAllText(Remote("skip/m/a.txt")));
        Assert.Equal("moved too", File.ReadAllText(Remote("skip/c.txt")));
        client.Disconnect();
        Directory.Delete(local, true);
    }

    [Theory]
    [InlineData(ProxyType.PROXY_TYPE_SOCKS5)]
    [InlineData(ProxyType.PROXY_TYPE_HTTP)]
    public async Task ThroughProxies(ProxyType type)
    {
        server.Write("proxied.txt", "through the proxy");
        var client = server.NewClient();
        client.ProxyType = type;
        client.ProxyHost = "127.0.0.1";
        client.ProxyPort = type == ProxyType.PROXY_TYPE_HTTP ? proxies.HttpPort : proxies.SocksPort;
        if (type == ProxyType.PROXY_TYPE_HTTP)
        {
            client.ProxyUser = ProxyServers.HttpUser;
            client.ProxyPassword = new SecretString(proxies.Password);
        }

        using (client)
        {
            await Connected(client);
            var list = await Done(client, client.List(server.Root));
            Assert.Contains(list.List, i => i.Name == "proxied.txt");
            var memory = new byte[17];
            Assert.Equal(CompletionCode.SUCCESS, (await Done(client, client.Download($"{server.Root}/proxied.txt", memory))).Result);
            Assert.Equal("through the proxy", Encoding.ASCII.GetString(memory));
            client.Disconnect();
        }
    }

    [Fact]
    public async Task ErrorsEndInResults()
    {
        using (var wrong = server.NewClient())
        {
            wrong.Password = new SecretString("wrong");
            var refused = await Assert.ThrowsAsync<FailException>(() => wrong.ConnectAsync().WaitAsync(TimeSpan.FromSeconds(30)));
            Assert.Equal(CompletionCode.FTP_FAIL_LOGGIN_DENIED, (CompletionCode)refused.HResult);
        }

        using (var client = await Connected(server.NewClient()))
        {
            var missing = await Done(client, client.Download($"{server.Root}/missing.txt", new byte[10]));
            Assert.Equal(CompletionCode.FTP_FAIL_FILE_UNAVAILABLE, missing.Result);
            var rename = await Done(client, client.Rename($"{server.Root}/missing.txt", "other.txt"));
            Assert.Equal(CompletionCode.FTP_FAIL_FILE_UNAVAILABLE, rename.Result);
            Assert.Equal(CompletionCode.FTP_FAIL_FILE_UNAVAILABLE, (await Done(client, client.NewDir($"{server.Root}/missing/new"))).Result);
            client.Disconnect();
        }

        using var closed = server.NewClient();
        closed.Port = ProxyServers.FreePort();
        await Assert.ThrowsAnyAsync<Exception>(() => closed.ConnectAsync().WaitAsync(TimeSpan.FromSeconds(30)));
        Assert.Equal(ConnectionState.Disconnected, closed.State);
        Assert.NotEqual(CompletionCode.SUCCESS, closed.DisconnectionReason);
    }
}
