// Placeholder for step 1: stands for ProxySsh (src/Core/ProxySsh.cs), which needs the SSH core of issue 6
// [SSH and SFTP]. ProxyTunnelCore names it for PROXY_TYPE_SSH; until then that proxy type fails with
// FAIL_NOT_IMPLEMENTED. Issue 6 deletes this file when it brings ProxySsh.cs into the build.
using System.Net;
using System.Net.Sockets;

namespace Daldevel.Protocols.Core;

internal class ProxySsh : Connection
{
    public ProxySsh(Connection next, Upper upper)
    {
        throw new FailException(CompletionCode.FAIL_NOT_IMPLEMENTED, "SSH proxies are not in this build yet");
    }

    public override bool Connected => false;
    public override Stream Stream => throw new FailException(CompletionCode.FAIL_NOT_CONNECTED);
    public override void Close() { }
    public override Task ConnectAsync(string host, int port, NetworkFamilyHint hint, CancellationToken cancellationToken) => throw new NotSupportedException();
    public override Task ConnectAsync(EndPoint address, CancellationToken cancellationToken) => throw new NotSupportedException();
    public override EndPoint GetPeerEndpoint() => throw new NotSupportedException();
    public override Socket GetSocket() => throw new NotSupportedException();
    public override Task SendEofAsync(CancellationToken cancellationToken) => throw new NotSupportedException();
}
