using System.Net;
using System.Net.Sockets;

namespace Daldevel.Protocols.Core;

// The connection through the gateway that a pre-connection blob (string 61) names. Its protocol is not in the
// files, so a connection through it fails as not implemented; the code offers it only when the blob is set.
internal class DaldevelGateway : Connection
{
    private readonly Connection next;

    public DaldevelGateway(Connection next, Upper upper)
    {
        this.next = next;
    }

    public override bool Connected => false;
    public override Stream Stream => throw new FailException(CompletionCode.FAIL_NOT_CONNECTED);
    public override void Close() => next.Close();
    public override Task ConnectAsync(string host, int port, NetworkFamilyHint hint, CancellationToken cancellationToken)
        => throw new FailException(CompletionCode.FAIL_NOT_IMPLEMENTED, "The gateway protocol is not in this build");
    public override Task ConnectAsync(EndPoint address, CancellationToken cancellationToken)
        => throw new FailException(CompletionCode.FAIL_NOT_IMPLEMENTED, "The gateway protocol is not in this build");
    public override EndPoint GetPeerEndpoint() => next.GetPeerEndpoint();
    public override Socket GetSocket() => next.GetSocket();
    public override Task SendEofAsync(CancellationToken cancellationToken) => next.SendEofAsync(cancellationToken);
}
