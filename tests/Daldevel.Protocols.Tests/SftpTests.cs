using System.Diagnostics;
using Xunit;

namespace Daldevel.Protocols.Tests;

// SftpClient against Debian's sshd: log-in methods, the host key check, transfers and commands.
[Collection("ssh")]
public sealed class SftpTests(SshServer server, ProxyServers proxies)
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
        ProxyServers.Run("/bin/chown", $"-R {SshServer.User} {server.Home}");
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
        ProxyServers.Run("/usr/bin/ssh-keygen", $"-q -s {server.Folder}/ca -I test -n {SshServer.User} {key}.pub");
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
        // With no one to ask, an unknown host is refused and not remembered.
        using (var unasked = new SftpClient { Host = "127.0.0.1", Port = server.Port, User = SshServer.User, Password = new SecretString(server.Password) })
        {
            File.Delete(server.KnownHosts);
            await Assert.ThrowsAsync<FailException>(() => unasked.ConnectAsync());
            Assert.False(File.Exists(server.KnownHosts));
        }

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
        ProxyServers.Run("/usr/bin/ssh-keygen", $"-H -f {server.KnownHosts}");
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
        File.SetLastWriteTimeUtc(Path.Combine(server.Home, "tree/sub/b.txt"), new DateTime(2020, 1, 2, 3, 4, 5, DateTimeKind.Utc));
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
            Assert.Equal(new DateTime(2020, 1, 2, 3, 4, 5, DateTimeKind.Utc), File.GetLastWriteTimeUtc(Path.Combine(local, "tree/sub/b.txt")));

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

    [Theory]
    [InlineData("cipher", "aes128-gcm@openssh.com")]
    [InlineData("cipher", "chacha20-poly1305@openssh.com")]
    [InlineData("cipher", "aes256-ctr")]
    [InlineData("cipher", "aes192-cbc")]
    [InlineData("cipher", "3des-cbc")]
    [InlineData("mac", "hmac-sha2-256-etm@openssh.com")]
    [InlineData("mac", "hmac-sha1-etm@openssh.com")]
    [InlineData("mac", "hmac-md5-96")]
    [InlineData("mac", "hmac-sha2-512")]
    [InlineData("kex", "ecdh-sha2-nistp521")]
    [InlineData("kex", "diffie-hellman-group-exchange-sha256")]
    [InlineData("kex", "diffie-hellman-group14-sha1")]
    [InlineData("hostkey", "rsa-sha2-512")]
    [InlineData("hostkey", "ecdsa-sha2-nistp256")]
    [InlineData("compression", "zlib@openssh.com")]
    public async Task ChosenAlgorithmIsUsed(string kind, string name)
    {
        server.Start("Ciphers +3des-cbc,aes192-cbc", "MACs +hmac-md5-96,hmac-sha1-etm@openssh.com",
            "KexAlgorithms +diffie-hellman-group14-sha1", "Compression yes");
        var log = new List<string>();
        using var client = await ConnectAsync(c =>
        {
            c.Password = new SecretString(server.Password);
            c.VerboseLevel = 2;
            c.Log += (_, _, text) => { lock (log) log.Add(text); };
            c.Compression = kind == "compression";
            c.SelectedAlgorithms = kind switch
            {
                "cipher" => new SshAlgorithms { Ciphers = [name] },
                "mac" => new SshAlgorithms { Ciphers = ["aes128-ctr"], Macs = [name] },
                "kex" => new SshAlgorithms { KeyExchanges = [name] },
                "hostkey" => new SshAlgorithms { HostKeys = [name] },
                _ => new SshAlgorithms()
            };
        });
        var data = new byte[200000];
        Random.Shared.NextBytes(data);
        Assert.Equal(CompletionCode.SUCCESS, (await client.UploadAsync(data, server.Home + "/algo.bin", null, Cancel(), null)).Result);
        var back = new byte[data.Length];
        Assert.Equal(CompletionCode.SUCCESS, (await client.DownloadAsync(server.Home + "/algo.bin", back, null, Cancel(), null)).Result);
        Assert.Equal(data, back);
        lock (log)
            Assert.Contains(log, l => l.StartsWith("Selected algorithms") && l.Contains(name));
    }

    [Fact]
    public async Task LongTransferSurvivesRekeysThatTheServerStarts()
    {
        server.Start("RekeyLimit 256K");
        using var client = await ConnectAsync();
        var data = new byte[1000000];
        Random.Shared.NextBytes(data);
        var back = new byte[data.Length];
        var cancel = Cancel();
        Assert.Equal(CompletionCode.SUCCESS, (await client.UploadAsync(data, server.Home + "/big.bin", null, cancel, null).WaitAsync(cancel.Token)).Result);
        Assert.Equal(CompletionCode.SUCCESS, (await client.DownloadAsync(server.Home + "/big.bin", back, null, cancel, null).WaitAsync(cancel.Token)).Result);
        Assert.Equal(data, back);
    }

    private static async Task<IDaldevelProtocolsResult> CompletedAsync(SftpClient client, nint id)
    {
        Assert.NotEqual(0, id);
        for (var i = 0; i < 3000; i++)
        {
            if (client.GetCompletedTransfer(id) is { } result)
                return result;
            await Task.Delay(20);
        }

        throw new TimeoutException();
    }

    [Fact]
    public async Task ConflictsAreDetectedAndAnswered()
    {
        server.Start();
        var remote = server.Home + "/conflict";
        HomeFile("conflict/a.txt", "old");
        var local = Directory.CreateTempSubdirectory("dldsftp").FullName;
        try
        {
            File.WriteAllText(local + "/a.txt", "new");
            File.WriteAllText(local + "/b.txt", "b");
            var answer = FileExistsResponse.FILE_EXISTS_SKIP;
            var asked = new List<string>();
            using var client = await ConnectAsync();
            client.FileExist += (_, name) => { asked.Add(name); return answer; };

            var id = client.Upload([local + "/a.txt", local + "/b.txt"], remote, TransferMode.TRANSFER_MODE_DETECT_CONFLICTS);
            var detected = (SftpResult)await CompletedAsync(client, id);
            Assert.True(detected.IsResumable);
            Assert.Equal([CompletionCode.FAIL_FILE_DOES_EXIST, CompletionCode.SUCCESS], detected.Details.Select(d => d.Result));
            Assert.False(File.Exists(remote + "/b.txt"));
            Assert.Equal(id, client.ResumeSkipAll(id));
            await CompletedAsync(client, id);
            Assert.Equal("old", File.ReadAllText(remote + "/a.txt"));
            Assert.Equal("b", File.ReadAllText(remote + "/b.txt"));

            // A rename onto a name that exists is a conflict too, found without asking; both files stay as they were.
            var renamed = await CompletedAsync(client, client.Rename(remote + "/b.txt", "a.txt", TransferMode.TRANSFER_MODE_DETECT_CONFLICTS));
            Assert.Equal(CompletionCode.FAIL_FILE_DOES_EXIST, renamed.Result);
            Assert.Empty(asked);
            Assert.Equal("old", File.ReadAllText(remote + "/a.txt"));
            Assert.Equal("b", File.ReadAllText(remote + "/b.txt"));

            Assert.Equal(CompletionCode.FAIL_FILE_DOES_EXIST, (await CompletedAsync(client, client.Upload(local + "/a.txt", remote))).Result);
            Assert.Equal("old", File.ReadAllText(remote + "/a.txt"));
            answer = FileExistsResponse.FILE_EXISTS_ABORT;
            Assert.Equal(CompletionCode.FAIL_ABORTED, (await CompletedAsync(client, client.Upload(local + "/a.txt", remote))).Result);
            answer = FileExistsResponse.FILE_EXISTS_OVERWRITE;
            Assert.Equal(CompletionCode.SUCCESS, (await CompletedAsync(client, client.Upload(local + "/a.txt", remote))).Result);
            Assert.Equal("new", File.ReadAllText(remote + "/a.txt"));
            Assert.Equal(3, asked.Count);
            Assert.All(asked, name => Assert.EndsWith("a.txt", name));

            File.WriteAllText(local + "/a.txt", "newer");
            await CompletedAsync(client, client.Upload(local + "/a.txt", remote, TransferMode.TRANSFER_MODE_OVERWRITE));
            Assert.Equal("newer", File.ReadAllText(remote + "/a.txt"));
            Assert.Equal(3, asked.Count);

            // A download without a mode asks too (the example's get without --overwrite).
            File.WriteAllText(local + "/a.txt", "local");
            Assert.Equal(CompletionCode.SUCCESS, (await client.DownloadAsync([remote + "/a.txt"], local, null, Cancel(), null)).Result);
            Assert.Equal(4, asked.Count);
            Assert.Equal("newer", File.ReadAllText(local + "/a.txt"));
            // The example's get without --overwrite downloads what does not conflict.
            File.Delete(local + "/b.txt");
            Assert.Equal(0, PlayerTests.Example("sftp", "--password", server.Password, "--known-hosts", server.KnownHosts,
                $"{SshServer.User}@127.0.0.1:{server.Port}", "get", remote + "/b.txt", local).Item1);
            Assert.Equal("b", File.ReadAllText(local + "/b.txt"));
        }
        finally
        {
            Directory.Delete(local, true);
        }
    }

    [Fact]
    public async Task TransferPausesResumesAndAborts()
    {
        server.Start();
        var local = Directory.CreateTempSubdirectory("dldsftp").FullName;
        try
        {
            var data = new byte[3000000];
            Random.Shared.NextBytes(data);
            File.WriteAllBytes(local + "/big.bin", data);
            using var client = await ConnectAsync();

            var id = client.Upload(local + "/big.bin", server.Home);
            client.PauseTransfer(id);
            await Task.Delay(500);
            var paused = client.PeekTransferProgress(id)!.Progress;
            await Task.Delay(300);
            Assert.False(client.PeekTransferProgress(id)!.Completed);
            Assert.Equal(paused, client.PeekTransferProgress(id)!.Progress);
            Assert.True(paused < data.Length);
            client.UnpauseTransfer(id);
            Assert.Equal(CompletionCode.SUCCESS, (await CompletedAsync(client, id)).Result);
            Assert.Equal(data, File.ReadAllBytes(server.Home + "/big.bin"));

            id = client.Upload(local + "/big.bin", server.Home + "/aborted", TransferMode.TRANSFER_MODE_OVERWRITE);
            client.PauseTransfer(id);
            client.Abort(id);
            client.UnpauseTransfer(id);
            Assert.NotEqual(CompletionCode.SUCCESS, (await CompletedAsync(client, id)).Result);
            Assert.Equal(CompletionCode.SUCCESS, (await client.ListAsync(server.Home + "/", Cancel())).Result);
        }
        finally
        {
            Directory.Delete(local, true);
        }
    }

    [Fact]
    public async Task FailuresEndInErrorResults()
    {
        server.Start(NoInteractive);
        var wrong = server.NewClient();
        wrong.Password = new SecretString("wrong");
        var failure = await Assert.ThrowsAsync<FailException>(() => wrong.ConnectAsync().WaitAsync(TimeSpan.FromSeconds(60)));
        Assert.Equal(ConnectionState.Disconnected, wrong.State);
        Assert.NotEqual(CompletionCode.SUCCESS, (CompletionCode)failure.HResult);

        var closed = new SftpClient { Host = "127.0.0.1", Port = ProxyServers.FreePort(), User = SshServer.User, Password = new SecretString(server.Password) };
        await Assert.ThrowsAnyAsync<Exception>(() => closed.ConnectAsync().WaitAsync(TimeSpan.FromSeconds(60)));
        Assert.Contains("refused", DaldevelProtocolsHelper.StringFromError(closed.DisconnectionReason));

        using var client = await ConnectAsync();
        var disconnected = new TaskCompletionSource();
        client.Disconnected += (_, _) => disconnected.TrySetResult();
        var data = new byte[3000000];
        var id = client.Upload(data, server.Home + "/cut.bin");
        client.PauseTransfer(id);
        await Task.Delay(300);
        server.Stop();
        client.UnpauseTransfer(id);
        await disconnected.Task.WaitAsync(TimeSpan.FromSeconds(60));
        Assert.NotEqual(CompletionCode.SUCCESS, (await CompletedAsync(client, id)).Result);
        Assert.Equal(ConnectionState.Disconnected, client.State);
    }

    [Theory]
    [InlineData("jump")]
    [InlineData("socks5")]
    [InlineData("http")]
    public async Task ConnectsThroughJumpHostsAndProxies(string way)
    {
        server.Start();
        int Accepted() { lock (server.Log) return server.Log.Count(l => l.StartsWith("Accepted")); }
        void Through(SftpClient c, string proxyPassword)
        {
            c.Password = new SecretString(server.Password);
            switch (way)
            {
                case "jump":
                    c.Jumps = [new SshJump { Host = "127.0.0.1", Port = server.Port, User = SshServer.User, Password = new SecretString(server.Password) }];
                    break;
                case "socks5":
                    c.ProxyType = ProxyType.PROXY_TYPE_SOCKS5;
                    c.ProxyHost = "127.0.0.1";
                    c.ProxyPort = proxies.SocksPort;
                    c.ProxyUser = ProxyServers.SocksUser;
                    c.ProxyPassword = new SecretString(proxyPassword);
                    break;
                case "http":
                    c.ProxyType = ProxyType.PROXY_TYPE_HTTP;
                    c.ProxyHost = "127.0.0.1";
                    c.ProxyPort = proxies.HttpPort;
                    c.ProxyUser = ProxyServers.HttpUser;
                    c.ProxyPassword = new SecretString(proxyPassword);
                    break;
            }
        }

        if (way != "jump")
        {
            // The proxy refuses a wrong password: the connection goes through it.
            using var refused = server.NewClient();
            Through(refused, "wrong");
            await Assert.ThrowsAnyAsync<Exception>(() => refused.ConnectAsync().WaitAsync(TimeSpan.FromSeconds(60)));
        }

        var before = Accepted();
        using var client = await ConnectAsync(c => Through(c, proxies.Password));
        Assert.Equal(CompletionCode.SUCCESS, (await client.ListAsync(server.Home + "/", Cancel())).Result);
        Assert.Equal(before + (way == "jump" ? 2 : 1), Accepted());
    }
}
