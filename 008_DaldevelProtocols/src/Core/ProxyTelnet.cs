/*
 * Tunnels a connection through a proxy that takes a plain-text connect command. It opens the
 * wrapped connection to the proxy host and port read from the properties, then writes one line
 * naming the final target. Each public ConnectAsync overload first records the target, as either a
 * host name or an IP address plus port. The shared private ConnectAsync then does the proxy steps
 * in order and returns once the command is written. Stream, Connected, socket, Close and
 * end-of-data all pass straight to the wrapped connection.
 */
using System.Net;
using System.Net.Sockets;

namespace Daldevel.Protocols.Core;

internal class ProxyTelnet : Connection
{
    public override bool Connected => this.next.Connected;

    public override Stream Stream => this.next.Stream;

    private string host;

    private IPAddress ipAddress;

    private readonly Connection next;

    private int port;

    private readonly Upper upper;

    private string user;

    public ProxyTelnet(Connection next, Upper upper)
    {
        this.next = next;
        this.upper = upper;
    }

    public override void Close()
    {
        this.next.Close();
    }

    /// <summary>
    /// Needs the target fields set by a public overload first. The proxy itself is reached with
    /// IPV_ANY, whatever hint the caller gave.
    /// </summary>
    public async Task ConnectAsync(CancellationToken cancellationToken)
    {
        string host = this.upper.String(CommonProperty.PROXY_HOST, 0);

        if (string.IsNullOrEmpty(host))
        {
            throw new FailException(CompletionCode.FAIL_INVALID_ARG, "No host provided");
        }

        int port = (int)this.upper.Value(CommonProperty.PROXY_PORT, 0);
        await this.next.ConnectAsync(host, port, NetworkFamilyHint.IPV_ANY, cancellationToken);
        await this.ConnextThroughProxyAsync(cancellationToken);
    }

    public override async Task ConnectAsync(string host, int port, NetworkFamilyHint hint, CancellationToken cancellationToken)
    {
        this.ipAddress = null;
        this.host = null;
        this.port = port;

        // With the hint at 1, the name is resolved here and the proxy is given the address text.
        // If resolution yields null, the name is passed on unchanged.
        if (this.upper.Value(CommonProperty.PROXY_RESOLVE_HINT, 0) == 1)
        {
            this.ipAddress = await host.GetIPAddressAsync(NetworkFamilyHint.IPV_ANY);
        }

        if (this.ipAddress == null)
        {
            this.host = host;
        }

        await this.ConnectAsync(cancellationToken);
    }

    public override async Task ConnectAsync(EndPoint address, CancellationToken cancellationToken)
    {
        if (address is not IPEndPoint endpoint)
        {
            throw new FailException(CompletionCode.FAIL, "Unsupported EndPoint type");
        }

        this.ipAddress = endpoint.Address;
        this.port = endpoint.Port;
        this.host = null;

        await this.ConnectAsync(cancellationToken);
    }

    private async Task ConnextThroughProxyAsync(CancellationToken cancellationToken)
    {
        if (this.upper.VerboseLevel > 1)
        {
            this.upper.LogVerbose("Attempting Telnet proxy connection");
        }

        this.user = this.upper.String(CommonProperty.PROXY_USER, 0);
        // The overloads set exactly one of the two fields, so this picks whichever target form was
        // recorded.
        string host = this.host ?? this.ipAddress.ToString();
        var contentCommand = new WorkBuffer(100);

        string preconnectRequest = this.upper.NeedCommand(26);

        if (string.IsNullOrEmpty(preconnectRequest))
        {
            // For a target of hostA on port 23 this writes "connect hostA 23\n". A configured
            // command replaces the line wholly, with no target added.
            contentCommand.AppendUtf8($"connect {host} {this.port}\n");
        }
        else
        {
            contentCommand.AppendUtf8(preconnectRequest);
        }

        await this.next.Stream.WriteAsync(contentCommand.Memory, cancellationToken);
    }

    /// <summary>
    /// Reports the final target, not the proxy, and only when it is known as an address. A name
    /// target gives null.
    /// </summary>
    public override EndPoint GetPeerEndpoint()
    {
        if (this.host != null)
        {
            return null;
        }
        else if (this.ipAddress == null)
        {
            return null;
        }

        return new IPEndPoint(this.ipAddress, this.port);
    }

    public override Socket GetSocket()
    {
        return this.next.GetSocket();
    }

    public override async Task SendEofAsync(CancellationToken cancellationToken)
    {
        await this.next.SendEofAsync(cancellationToken);
    }
}
