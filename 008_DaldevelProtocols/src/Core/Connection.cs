using System.Net;
using System.Net.Sockets;

namespace Daldevel.Protocols.Core;

// A byte stream to a peer: a TCP socket, or a proxy or TLS layer over another connection.
internal abstract class Connection
{
    public abstract bool Connected { get; }

    public abstract Stream Stream { get; }

    public abstract void Close();

    public abstract Task ConnectAsync(string host, int port, NetworkFamilyHint hint, CancellationToken cancellationToken);

    public abstract Task ConnectAsync(EndPoint address, CancellationToken cancellationToken);

    public abstract EndPoint GetPeerEndpoint();

    public abstract Socket GetSocket();

    // Half close: the peer reads the end of the stream, this side can still read.
    public abstract Task SendEofAsync(CancellationToken cancellationToken);
}

internal abstract class Listener
{
    public abstract bool Connected { get; }

    public abstract Task<Connection> AcceptAsync(CancellationToken cancellationToken);

    public abstract void Close();

    public abstract Socket GetSocket();

    public abstract void Listen(EndPoint endpoint);

    public abstract void Listen(int port, NetworkFamilyHint hint);
}
