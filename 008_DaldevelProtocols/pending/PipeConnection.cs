// Placeholder for step 2: the Windows named pipe of ssh-agent ("openssh-ssh-agent") that OpenSshAgentClient opens on
// Windows. It belongs to the Windows-only paths of issue 7 [SSH security devices], which replaces this file.
using System.Net;
using System.Net.Sockets;

namespace Daldevel.Protocols.Core;

internal class PipeConnection : Connection
{
    public override bool Connected => false;
    public override Stream Stream => throw new FailException(CompletionCode.FAIL_NOT_CONNECTED);
    public override void Close() { }
    public override Task ConnectAsync(string host, int port, NetworkFamilyHint hint, CancellationToken cancellationToken) =>
        throw new FailException(CompletionCode.FAIL_NOT_IMPLEMENTED, "The Windows agent pipe is not in this build yet");
    public override Task ConnectAsync(EndPoint address, CancellationToken cancellationToken) => throw new NotSupportedException();
    public override EndPoint GetPeerEndpoint() => throw new NotSupportedException();
    public override Socket GetSocket() => throw new NotSupportedException();
    public override Task SendEofAsync(CancellationToken cancellationToken) => throw new NotSupportedException();
}
