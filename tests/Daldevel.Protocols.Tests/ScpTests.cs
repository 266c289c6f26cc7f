using System.Threading.Channels;
using Daldevel.Protocols.Core;
using Xunit;

namespace Daldevel.Protocols.Tests;

// The SCP engine (Core.Scp, which no public client wraps) against Debian's sshd: it runs scp -f/-t and ls on the server.
[Collection("ssh")]
public sealed class ScpTests(SshServer server)
{
    private sealed class Session : IDisposable
    {
        public readonly Scp Scp;
        private readonly TaskCompletionSource<bool> connected = new(TaskCreationOptions.RunContinuationsAsynchronously);
        private readonly Channel<Transfer> completed = Channel.CreateUnbounded<Transfer>();

        public Session(SshServer server)
        {
            File.Delete(server.KnownHosts);
            var upper = new Upper(callback =>
            {
                switch (callback)
                {
                    case CallbackSshServerAuthentication authentication:
                        authentication.Response = SshServerAuthenticationResponse.SSH_SERVER_AUTHENTICATION_ONE_TIME;
                        break;
                    case CallbackCompleted transfer:
                        completed.Writer.TryWrite(transfer.Transfer);
                        break;
                    case { MethodId: Callback.Method.CONNECTED }:
                        connected.TrySetResult(true);
                        break;
                    case { MethodId: Callback.Method.DISCONNECTED }:
                        connected.TrySetResult(false);
                        break;
                }
            });
            upper.SetSshAlgorithms(new SshAlgorithms());
            upper.SetString(CommonProperty.USER, SshServer.User);
            upper.SetString(CommonProperty.PASSWORD, server.Password);
            upper.SetString(CommonProperty.HOST_NAME, "127.0.0.1");
            upper.SetString(CommonProperty.HOST_ADDRESS, "127.0.0.1");
            upper.SetValue(CommonProperty.PORT, server.Port);
            upper.SetValue(CommonProperty.TIMEOUT, 20);
            Scp = new Scp(upper);
            Scp.Connect(null);
            Assert.True(connected.Task.WaitAsync(TimeSpan.FromSeconds(30)).Result);
        }

        public async Task<ScpResult> RunAsync(Transfer transfer)
        {
            Assert.Same(transfer, await completed.Reader.ReadAsync().AsTask().WaitAsync(TimeSpan.FromSeconds(30)));
            return new ScpResult(transfer);
        }

        public void Dispose() => Scp.Disconnect();
    }

    [Fact]
    public async Task ListsDownloadsAndUploads()
    {
        server.Start();
        File.WriteAllText(Path.Combine(server.Home, "scp.txt"), "hello scp");
        Directory.CreateDirectory(Path.Combine(server.Home, "scpdir"));
        ProxyServers.Run("/bin/chown", $"-R {SshServer.User} {server.Home}");
        using var session = new Session(server);

        var list = await session.RunAsync(session.Scp.QueryList(server.Home));
        Assert.Equal(CompletionCode.SUCCESS, list.Result);
        Assert.Contains(list.List, i => i.Name == "scp.txt" && i.Size == 9 && !i.IsDirectory);
        Assert.Contains(list.List, i => i.Name == "scpdir" && i.IsDirectory);

        var local = Directory.CreateTempSubdirectory("dldscp").FullName;
        try
        {
            var get = await session.RunAsync(session.Scp.Get([server.Home + "/scp.txt"], local, TransferMode.TRANSFER_MODE_OVERWRITE));
            Assert.Equal(CompletionCode.SUCCESS, get.Result);
            Assert.Equal("hello scp", File.ReadAllText(Path.Combine(local, "scp.txt")));

            File.WriteAllText(Path.Combine(local, "up.txt"), "uploaded by scp");
            var put = await session.RunAsync(session.Scp.Put([Path.Combine(local, "up.txt")], server.Home + "/scpdir", TransferMode.TRANSFER_MODE_OVERWRITE));
            Assert.Equal(CompletionCode.SUCCESS, put.Result);
            Assert.All(put.Details, d => Assert.Equal(CompletionCode.SUCCESS, d.Result));
            Assert.Equal("uploaded by scp", File.ReadAllText(Path.Combine(server.Home, "scpdir/up.txt")));

            // A folder that the user can't write to (root's): the sink refuses the file, and the item fails.
            Directory.CreateDirectory(Path.Combine(server.Home, "locked"));
            var refused = await session.RunAsync(session.Scp.Put([Path.Combine(local, "up.txt")], server.Home + "/locked", TransferMode.TRANSFER_MODE_OVERWRITE));
            Assert.Equal(CompletionCode.FAIL, Assert.Single(refused.Details).Result);
            Assert.False(File.Exists(Path.Combine(server.Home, "locked/up.txt")));
        }
        finally
        {
            Directory.Delete(local, true);
        }
    }
}
