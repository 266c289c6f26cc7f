using System.Diagnostics;
using Xunit;

namespace Daldevel.Protocols.Tests;

// SftpClient against Debian's sshd: log-in methods, the host key check, transfers and commands.
[Collection("ssh")]
public sealed class SftpTests(SshServer server)
{
    private const string NoPassword = "PasswordAuthentication no";
    private const string NoInteractive = "KbdInteractiveAuthentication no";

    private static CancellationTokenSource Cancel() => new(TimeSpan.FromSeconds(60));

    private async Task<SftpClient> ConnectAsync(Action<SftpClient>? setup = null)
    {
        var client = server.NewClient();
        if (setup == null)
        {
            client.Password = new SecretString(server.Password);
        }
        else
        {
            setup(client);
        }

        await client.ConnectAsync().WaitAsync(TimeSpan.FromSeconds(60));
        Assert.Equal(ConnectionState.Connected, client.State);
        return client;
    }

    // A file in the user's home, owned by the user.
    private string HomeFile(string name, string text)
    {
        var path = Path.Combine(server.Home, name);
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        File.WriteAllText(path, text);
        SshServer.Run("/bin/chown", $"-R {SshServer.User} {server.Home}");
        return path;
    }

    [Fact]
    public async Task PasswordLogsIn()
    {
        server.Start(NoInteractive);
        using var client = await ConnectAsync();
        Assert.Contains("password", string.Join("\n", server.Log.TakeLast(10)));
    }

    [Fact]
    public async Task KeyboardInteractiveAsksTheUser()
    {
        server.Start(NoPassword);
        var prompts = new List<string?>();
        using var client = await ConnectAsync(c => c.Interactive += (_, question) =>
        {
            prompts.Add(question.Prompt);
            question.Response = new SecretString(server.Password);
        });
        Assert.Contains(prompts, p => p != null && p.Contains("Password"));
    }

    [Theory]
    [InlineData("rsa", "", "RFC4716", false)]
    [InlineData("ecdsa", "", "PEM", true)]
    [InlineData("ed25519", "key pass", "RFC4716", false)]
    public async Task PublicKeyLogsIn(string type, string passphrase, string format, bool inline)
    {
        server.Start(NoPassword, NoInteractive);
        var key = server.NewKey(type, passphrase, format);
        using var client = await ConnectAsync(c =>
        {
            if (inline)
                c.SshKeyData = File.ReadAllText(key);
            else
                c.SshKeyPath = key;
            if (passphrase.Length > 0)
                c.SshKeyPassword = new SecretString(passphrase);
        });
        Assert.Contains(server.Log, l => l.Contains("Accepted publickey"));
    }

    [Fact]
    public async Task CertificateLogsIn()
    {
        server.Start(NoPassword, NoInteractive);
        var key = server.NewKey("ecdsa");
        File.WriteAllText(server.AuthorizedKeys, "");
        SshServer.Run("/usr/bin/ssh-keygen", $"-q -s {server.Folder}/ca -I test -n {SshServer.User} {key}.pub");
        using var client = await ConnectAsync(c => c.SshKeyPath = key);
        Assert.Contains(server.Log, l => l.Contains("Accepted publickey") && l.Contains("CERT"));
    }

    [Fact]
    public async Task AgentLogsIn()
    {
        server.Start(NoPassword, NoInteractive);
        var key = server.NewKey("ed25519");
        var socket = Path.Combine(server.Folder, "agent.sock");
        using var agent = Process.Start(new ProcessStartInfo("ssh-agent", ["-D", "-a", socket]) { RedirectStandardOutput = true })!;
        var previous = Environment.GetEnvironmentVariable("SSH_AUTH_SOCK");
        try
        {
            for (var i = 0; i < 100 && !File.Exists(socket); i++)
                Thread.Sleep(50);
            var add = new ProcessStartInfo("ssh-add", [key]) { RedirectStandardError = true };
            add.Environment["SSH_AUTH_SOCK"] = socket;
            Process.Start(add)!.WaitForExit();
            Environment.SetEnvironmentVariable("SSH_AUTH_SOCK", socket);
            using var client = await ConnectAsync(c => c.UseAgent = true);
        }
        finally
        {
            Environment.SetEnvironmentVariable("SSH_AUTH_SOCK", previous);
            agent.Kill();
            File.Delete(socket);
        }
    }

    [Fact]
    public async Task HostKeyIsAskedRememberedAndAskedAgainWhenChanged()
    {
        server.Start();
        var asked = 0;
        using (var client = server.NewClient())
        {
            client.Password = new SecretString(server.Password);
            client.SshServerAuthentication += (_, code, _) =>
            {
                asked++;
                Assert.Equal(SshServerAuthenticationCode.SSH_SERVER_AUTHENTICATION_NOT_KNOWN, code);
                return SshServerAuthenticationResponse.SSH_SERVER_AUTHENTICATION_REMEMBER;
            };
            await client.ConnectAsync();
        }

        Assert.Equal(1, asked);
        var remembered = File.ReadAllText(server.KnownHosts);

        async Task<int> ReconnectAsync(SshServerAuthenticationResponse answer)
        {
            var count = 0;
            using var client = new SftpClient { Host = "127.0.0.1", Port = server.Port, User = SshServer.User, Password = new SecretString(server.Password) };
            client.SshServerAuthentication += (_, _, _) => { count++; return answer; };
            await client.ConnectAsync();
            return count;
        }

        Assert.Equal(0, await ReconnectAsync(SshServerAuthenticationResponse.SSH_SERVER_AUTHENTICATION_ABORT));

        // Another key for the same host and port: asked again, and refusing it ends the connection.
        var other = File.ReadAllText(Path.Combine(server.Folder, "ca.pub")).Split(' ');
        File.WriteAllText(server.KnownHosts, $"[127.0.0.1]:{server.Port} {other[0]} {other[1]}\n");
        Assert.Equal(1, await ReconnectAsync(SshServerAuthenticationResponse.SSH_SERVER_AUTHENTICATION_ONE_TIME));
        await Assert.ThrowsAsync<FailException>(() => ReconnectAsync(SshServerAuthenticationResponse.SSH_SERVER_AUTHENTICATION_ABORT));

        // A hashed entry (ssh-keygen -H) is known too.
        File.WriteAllText(server.KnownHosts, remembered);
        SshServer.Run("/usr/bin/ssh-keygen", $"-H -f {server.KnownHosts}");
        Assert.DoesNotContain("127.0.0.1", File.ReadAllText(server.KnownHosts));
        Assert.Equal(0, await ReconnectAsync(SshServerAuthenticationResponse.SSH_SERVER_AUTHENTICATION_ABORT));
    }

    [Fact]
    public async Task ListsDownloadsAndUploads()
    {
        server.Start();
        HomeFile("hello.txt", "hello");
        HomeFile("tree/a.txt", "a");
        HomeFile("tree/sub/b.txt", "bb");
        File.SetLastWriteTimeUtc(Path.Combine(server.Home, "hello.txt"), new DateTime(2020, 1, 2, 3, 4, 5, DateTimeKind.Utc));
        using var client = await ConnectAsync();
        client.PreserveTime = true;

        var list = await client.ListAsync(server.Home + "/", Cancel());
        Assert.Equal(CompletionCode.SUCCESS, list.Result);
        Assert.Contains(list.List, i => i.Name == "hello.txt" && i.Size == 5 && !i.IsDirectory);
        Assert.Contains(list.List, i => i.Name == "tree" && i.IsDirectory);

        var local = Directory.CreateTempSubdirectory("dldsftp").FullName;
        try
        {
            var get = await client.DownloadAsync([server.Home + "/hello.txt", server.Home + "/tree"], local, null, Cancel(), null);
            Assert.Equal(CompletionCode.SUCCESS, get.Result);
            Assert.Equal("hello", File.ReadAllText(Path.Combine(local, "hello.txt")));
            Assert.Equal(new DateTime(2020, 1, 2, 3, 4, 5, DateTimeKind.Utc), File.GetLastWriteTimeUtc(Path.Combine(local, "hello.txt")));
            Assert.Equal("bb", File.ReadAllText(Path.Combine(local, "tree/sub/b.txt")));

            var memory = new byte[5];
            Assert.Equal(CompletionCode.SUCCESS, (await client.DownloadAsync(server.Home + "/hello.txt", memory, null, Cancel(), null)).Result);
            Assert.Equal("hello"u8.ToArray(), memory);

            var upload = Path.Combine(local, "up");
            Directory.CreateDirectory(Path.Combine(upload, "deep"));
            File.WriteAllText(Path.Combine(upload, "deep/c.txt"), "ccc");
            var stamp = new DateTime(2021, 6, 7, 8, 9, 10, DateTimeKind.Utc);
            File.SetLastWriteTimeUtc(Path.Combine(upload, "deep/c.txt"), stamp);
            var put = await client.UploadAsync([upload], server.Home, null, Cancel(), null);
            Assert.Equal(CompletionCode.SUCCESS, put.Result);
            Assert.Equal("ccc", File.ReadAllText(Path.Combine(server.Home, "up/deep/c.txt")));
            Assert.Equal(stamp, File.GetLastWriteTimeUtc(Path.Combine(server.Home, "up/deep/c.txt")));

            var data = new byte[300000];
            Random.Shared.NextBytes(data);
            Assert.Equal(CompletionCode.SUCCESS, (await client.UploadAsync(data, server.Home + "/mem.bin", null, Cancel(), null)).Result);
            Assert.Equal(data, File.ReadAllBytes(Path.Combine(server.Home, "mem.bin")));
        }
        finally
        {
            Directory.Delete(local, true);
        }
    }

    [Fact]
    public async Task RenamesDeletesMakesDirectoriesCopiesAndMoves()
    {
        server.Start();
        HomeFile("ops/a.txt", "a");
        HomeFile("ops/tree/b.txt", "b");
        var ops = server.Home + "/ops";
        using var client = await ConnectAsync();

        Assert.Equal(CompletionCode.SUCCESS, (await client.NewDirAsync(ops + "/made", Cancel())).Result);
        Assert.True(Directory.Exists(ops + "/made"));
        Assert.Equal(CompletionCode.SUCCESS, (await client.RenameAsync(ops + "/a.txt", "renamed.txt", Cancel())).Result);
        Assert.Equal("a", File.ReadAllText(ops + "/renamed.txt"));
        Assert.Equal(CompletionCode.SUCCESS, (await client.CopyAsync([ops + "/renamed.txt", ops + "/tree"], ops + "/made", Cancel())).Result);
        Assert.Equal("a", File.ReadAllText(ops + "/renamed.txt"));
        Assert.Equal("b", File.ReadAllText(ops + "/made/tree/b.txt"));
        Assert.Equal(CompletionCode.SUCCESS, (await client.MoveAsync([ops + "/tree"], ops + "/made/tree", Cancel())).Result);
        Assert.False(Directory.Exists(ops + "/tree"));
        Assert.Equal("b", File.ReadAllText(ops + "/made/tree/tree/b.txt"));
        Assert.Equal(CompletionCode.SUCCESS, (await client.DeleteAsync([ops + "/made"], Cancel())).Result);
        Assert.False(Directory.Exists(ops + "/made"));
        Assert.True(File.Exists(ops + "/renamed.txt"));
    }

    [Fact]
    public async Task ExecutesCommandsAndGivesSudoItsPassword()
    {
        server.Start();
        using var client = await ConnectAsync();
        var echo = await client.ExecuteAsync("echo $USER; echo out", Cancel());
        Assert.Equal(CompletionCode.SUCCESS, echo.Result);
        Assert.Equal($"{SshServer.User}\nout\n", echo.Reply);
        var sudo = await client.ExecuteAsync("sudo -S -k -p '' id -u", new SecretString(server.Password), Cancel());
        Assert.Equal("0\n", sudo.Reply);
    }
}
