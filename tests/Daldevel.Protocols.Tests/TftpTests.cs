using System.Text;
using Xunit;

namespace Daldevel.Protocols.Tests;

// TftpClient against tftpd-hpa: files and memory both ways, a file of a multiple of the block size, one past 65536 blocks, and the errors.
public sealed class TftpTests(TftpServer server) : IClassFixture<TftpServer>
{
    private static async Task<TftpResult> Done(TftpClient client, nint id)
    {
        Assert.NotEqual(0, id);
        return await client.WaitTransferAsync(id).WaitAsync(TimeSpan.FromSeconds(60));
    }

    [Fact]
    public async Task GetsAndPutsFilesAndMemory()
    {
        // 1468-byte blocks: two full blocks end with an empty one.
        var exact = new string('e', 2 * 1468);
        var large = string.Concat(Enumerable.Range(0, 20000).Select(i => $"{i},"));
        server.Write("exact.txt", exact);
        server.Write("large.txt", large);
        var local = Directory.CreateTempSubdirectory("dldtftp").FullName;
        using var client = server.NewClient();
        await client.ConnectAsync().WaitAsync(TimeSpan.FromSeconds(30));

        var get = await Done(client, client.Download(["exact.txt", "large.txt"], local));
        Assert.Equal(CompletionCode.SUCCESS, get.Result);
        Assert.Equal(exact, File.ReadAllText(Path.Combine(local, "exact.txt")));
        Assert.Equal(large, File.ReadAllText(Path.Combine(local, "large.txt")));

        var memory = new byte[exact.Length];
        Assert.Equal(CompletionCode.SUCCESS, (await Done(client, client.Download("exact.txt", memory))).Result);
        Assert.Equal(exact, Encoding.ASCII.GetString(memory));

        File.WriteAllText(Path.Combine(local, "up.txt"), large);
        Assert.Equal(CompletionCode.SUCCESS, (await Done(client, client.Upload([Path.Combine(local, "up.txt")], "/"))).Result);
        Assert.Equal(large, File.ReadAllText(Path.Combine(server.Root, "up.txt")));

        Assert.Equal(CompletionCode.SUCCESS, (await Done(client, client.Upload(Encoding.ASCII.GetBytes(exact), "mem.txt"))).Result);
        Assert.Equal(exact, File.ReadAllText(Path.Combine(server.Root, "mem.txt")));

        // Past 65536 blocks: the block number on the wire wraps.
        var big = new byte[65537 * 1468 + 7];
        Random.Shared.NextBytes(big);
        File.WriteAllBytes(Path.Combine(server.Root, "big.bin"), big);
        var got = new byte[big.Length];
        Assert.Equal(CompletionCode.SUCCESS, (await Done(client, client.Download("big.bin", got))).Result);
        Assert.True(big.AsSpan().SequenceEqual(got));

        client.Disconnect();
        Directory.Delete(local, true);
    }

    [Fact]
    public async Task ErrorsEndInResults()
    {
        using (var client = server.NewClient())
        {
            await client.ConnectAsync().WaitAsync(TimeSpan.FromSeconds(30));
            var missing = await Done(client, client.Download(["missing.txt"], server.Folder));
            Assert.Equal(CompletionCode.FAIL_PATH_DOES_NOT_EXIST, missing.Details[0].Result);
            client.Disconnect();
        }

        using var closed = server.NewClient();
        closed.Port = ProxyServers.FreePort();
        closed.Timeout = 1;
        await closed.ConnectAsync().WaitAsync(TimeSpan.FromSeconds(30));
        var noAnswer = await Done(closed, closed.Download("exact.txt", new byte[10]));
        Assert.Equal(CompletionCode.FAIL_TIMEOUT, noAnswer.Result);
        closed.Disconnect();

        // One transfer aborted: it stops there, and the session goes on.
        server.Write("abort.txt", new string('a', 1000 * 1468));
        using var aborting = server.NewClient();
        await aborting.ConnectAsync().WaitAsync(TimeSpan.FromSeconds(30));
        var id = aborting.Download("abort.txt", new byte[1000 * 1468]);
        aborting.Abort(id);
        Assert.Equal(CompletionCode.FAIL_ABORTED, (await Done(aborting, id)).Result);
        Assert.Equal(ConnectionState.Connected, aborting.State);
        aborting.Disconnect();
    }
}
