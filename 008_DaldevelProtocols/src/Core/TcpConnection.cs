/*
 * Provides a plain TCP connection over a socket. ConnectAsync resolves a name, then races the
 * socket connect against a Timeout-millisecond delay. Only when the connect succeeds does it wrap
 * the socket in the NetworkStream that Stream hands out. The accepting-side constructor wraps an
 * already connected socket instead. Close and the finalizer dispose both the stream and the
 * socket.
 */
using System.Net;
using System.Net.Sockets;

namespace Daldevel.Protocols.Core;

internal class TcpConnection : Connection
{
    /// <summary>
    /// True once a stream exists, from a successful connect or the socket constructor until Close.
    /// It does not probe the socket.
    /// </summary>
    public override bool Connected => this.stream != null;

    public bool KeepAlive { get; set; }

    public override Stream Stream => this.stream ?? throw new FailException(CompletionCode.FAIL_NOT_CONNECTED);

    public int Timeout { get; set; } = 5000;

    private Socket socket;

    private NetworkStream stream;

    public TcpConnection()
    {
    }

    public TcpConnection(Socket socket)
    {
        this.socket = socket;
        this.stream = new NetworkStream(socket);
    }

    ~TcpConnection()
    {
        this.Close();
    }

    public override void Close()
    {
        if (this.stream != null)
        {
            this.stream.Dispose();
            this.stream = null;
        }

        this.socket?.Dispose();
        this.socket = null;
    }

    public override async Task ConnectAsync(string host, int port, NetworkFamilyHint hint, CancellationToken cancellationToken)
    {
        var address = await host.GetIPAddressAsync(hint);

        if (address == null)
        {
            throw new FailException(CompletionCode.FAIL_HOST_NOT_FOUND, "Unable to resolve host address");
        }

        await this.ConnectAsync(new IPEndPoint(address, port), cancellationToken);
    }

    public override async Task ConnectAsync(EndPoint address, CancellationToken cancellationToken)
    {
        using CancellationTokenSource timeoutCts = new CancellationTokenSource();
        using CancellationTokenSource connectCts = CancellationTokenSource.CreateLinkedTokenSource(timeoutCts.Token, cancellationToken);

        this.socket = new Socket(address.AddressFamily, SocketType.Stream, ProtocolType.IP);
        // KeepAlive is applied only here, so setting it after connecting does not change the open
        // socket.
        this.socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, this.KeepAlive);

        Task task = this.socket.ConnectAsync(address, connectCts.Token).AsTask();
        // The delay shares the linked token, so caller cancellation stops it as well as the
        // connect. The default of 5000 gives five seconds.
        Task delayTask = Task.Delay(this.Timeout, connectCts.Token);
        Task currentTask = await Task.WhenAny(task, delayTask);
        
        // Cancels whichever task lost the race, either the pending connect or the pending delay.
        timeoutCts.Cancel();

        if (currentTask == delayTask)
        {
            // The delay also ends when the caller cancels, so that case is raised as cancellation
            // and not reported as a timeout.
            cancellationToken.ThrowIfCancellationRequested();
            throw new FailException(CompletionCode.FAIL_TIMEOUT, "TCP connection timed out");
        }

        // Rethrows any connect failure or cancellation from the winning task before a stream is
        // made.
        await currentTask;
        this.stream = new NetworkStream(this.socket);
    }

    public override EndPoint GetPeerEndpoint()
    {
        return this.socket?.RemoteEndPoint;
    }

    public override Socket GetSocket()
    {
        return this.socket;
    }

    public override Task SendEofAsync(CancellationToken cancellationToken)
    {
        if (this.socket == null || !this.socket.Connected)
        {
            return Task.CompletedTask;
        }

        // Shuts only the sending side, so data from the peer can still be read.
        this.socket.Shutdown(SocketShutdown.Send);

        return Task.CompletedTask;
    }
}
