using System.IO.Pipes;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Versioning;

namespace Daldevel.Protocols.Core;

// A Windows named pipe on this machine, as the OpenSSH agent of Windows serves ("openssh-ssh-agent"); the host is the
// pipe's name.
[SupportedOSPlatform("windows")]
internal class PipeConnection : Connection
{
    private NamedPipeClientStream? pipe;

    public override bool Connected => pipe?.IsConnected ?? false;

    public override Stream Stream => pipe ?? throw new FailException(CompletionCode.FAIL_NOT_CONNECTED);

    public override void Close()
    {
        pipe?.Dispose();
        pipe = null;
    }

    public override async Task ConnectAsync(string host, int port, NetworkFamilyHint hint, CancellationToken cancellationToken)
    {
        Close();
        pipe = new NamedPipeClientStream(".", host, PipeDirection.InOut, PipeOptions.Asynchronous);
        await pipe.ConnectAsync(cancellationToken).ConfigureAwait(false);
    }

    public override Task ConnectAsync(EndPoint address, CancellationToken cancellationToken) => throw new NotSupportedException();

    public override EndPoint GetPeerEndpoint() => throw new NotSupportedException();

    public override Socket GetSocket() => throw new NotSupportedException();

    public override Task SendEofAsync(CancellationToken cancellationToken) => throw new NotSupportedException();
}
