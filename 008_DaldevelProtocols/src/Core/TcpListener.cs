/*
 * Runs a listening TCP socket and wraps each accepted socket in a new TcpConnection. Listen must
 * succeed before AcceptAsync, which otherwise fails with "not listening".
 */
using System.Net;
using System.Net.Sockets;

namespace Daldevel.Protocols.Core;

internal class TcpListener : Listener
{
    public override bool Connected => this.socket != null;

    private Socket socket;

    ~TcpListener()
    {
        this.Close();
    }

    public override async Task<Connection> AcceptAsync(CancellationToken cancellationToken)
    {
        if (this.socket == null)
        {
            throw new FailException(CompletionCode.FAIL, "not listening");
        }

        Socket acceptSocket = await this.socket.AcceptAsync(cancellationToken);
        return new TcpConnection(acceptSocket);
    }

    public override void Close()
    {
        this.socket?.Close();
        this.socket = null;
    }

    public override Socket GetSocket()
    {
        return this.socket;
    }

    public override void Listen(EndPoint endpoint)
    {
        // The new socket is stored only after bind and listen both succeed. On failure it is
        // disposed, the error is rethrown and the field keeps its old value.
        var newSocket = new Socket(endpoint.AddressFamily, SocketType.Stream, ProtocolType.IP);
        try
        {
            newSocket.Bind(endpoint);
            newSocket.Listen();
        }
        catch
        {
            newSocket.Dispose();
            throw;
        }
        this.socket = newSocket;
    }

    public override void Listen(int port, NetworkFamilyHint hint)
    {
        throw new NotSupportedException();
    }
}
