/*
 * Opens a connection through a SOCKS4 or SOCKS4A proxy. It connects the wrapped connection to the
 * configured proxy, sends one CONNECT request naming the target, and checks the eight-byte reply
 * before passing the stream through unchanged. The public ConnectAsync overloads set the target
 * fields first. The request then carries either the resolved IPv4 address or, when no address is
 * held, a placeholder address followed by the host name. Without the 4A flag, resolution to IPv4
 * is always attempted locally; with it, resolution happens only when the IP determination setting
 * is 1.
 */
using Daldevel.Protocols.Core;
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace Daldevel.Protocols.Core
{
    class ProxySocks4 : Connection
    {
        private const byte SOCKS4_VERSION = 4;

        private const int SOCKS4_REPLY_VERSION = 0;
        private const int SOCKS4_CONNECT = 1;
        /// <summary>
        /// Reply status for a granted request; every other status is treated as refusal.
        /// </summary>
        private const int SOCKS4_SUCCESS = 90;
        private const int SOCKS4_FAIL = 91;

        private string host;
        private IPAddress ipAddress;
        private readonly bool is4A;
        private readonly Connection next;
        private int port;
        private readonly Upper upper;

        public override bool Connected => next.Connected;

        public override Stream Stream => next.Stream;

        public ProxySocks4(Connection next, Upper upper, bool is4A = false)
        {
            this.next = next;
            this.upper = upper;
            this.is4A = is4A;
        }

        public override void Close()
        {
            next.Close();
        }

        private async Task ConnectAsync(CancellationToken cancellationToken)
        {
            string proxyHost = upper.String(Upper.CONFIG_PROXY_HOST, 0) ?? throw new FailException(CompletionCode.FAIL_INVALID_ARG, "No host provided");
            int proxyPort = (int)upper.Value(Upper.CONFIG_PROXY_PORT, 0);

            if (upper.VerboseLevel > 1)
            {
                upper.LogVerbose($"Connecting to SOCKS proxy {proxyHost}:{proxyPort}");
            }

            await next.ConnectAsync(proxyHost, proxyPort, NetworkFamilyHint.IPV_ANY, cancellationToken);

            await ConnextThroughProxyAsync(cancellationToken);
        }

        public override async Task ConnectAsync(string host, int port, NetworkFamilyHint familyHint, CancellationToken cancellationToken)
        {
            ipAddress = null;
            this.host = null;

            this.port = port;

            // Without is4A the condition is always true, so resolution is tried with FORCE_IPV4;
            // with is4A it depends on the configured value.
            if ((is4A ? upper.Value(Upper.CONFIG_PROXY_IP_DETERMINATION, 0) : 1) == 1)
            {
                ipAddress = await host.GetIPAddressAsync(NetworkFamilyHint.FORCE_IPV4);
            }

            // If resolution returns null, the name is kept and sent after the user field.
            if (ipAddress == null)
            {
                this.host = host;
            }

            await ConnectAsync(cancellationToken);
        }

        public override async Task ConnectAsync(EndPoint address, CancellationToken cancellationToken)
        {
            // Only IPv4 endpoints are accepted, because the request has exactly four bytes for the
            // address.
            if (address is not IPEndPoint ipe || ipe.AddressFamily != AddressFamily.InterNetwork)
            {
                throw new FailException(CompletionCode.FAIL_INVALID_ARG, "Unsupported EndPoint type");
            }

            ipAddress = ipe.Address;
            port = ipe.Port;
            host = null;

            await ConnectAsync(cancellationToken);
        }

        private async Task ConnextThroughProxyAsync(CancellationToken cancellationToken)
        {
            if (upper.VerboseLevel > 1)
            {
                upper.LogVerbose("SOCKS4" + ( is4A ? "A" : string.Empty ) + " connection");
            }

            if (ipAddress == null && host == null)
            { 
                throw new FailException(CompletionCode.FAIL_INVALID_ARG, "No host or IP address provided");
            }

            WorkBuffer buffer = new WorkBuffer(100);

            buffer.AppendByte(SOCKS4_VERSION);
            buffer.AppendByte(SOCKS4_CONNECT);

            // The port is written as two bytes in network order; 443 becomes 0x01 0xBB.
            buffer.AppendShortNetworkOrder((short)port);

            if (ipAddress != null)
            {
                buffer.Append(ipAddress.GetAddressBytes());
            }
            else
            {
                // With no address held, a fixed four-byte placeholder fills the address field, and
                // the name follows the user field further down.
                buffer.Append(BitConverter.GetBytes(0x01000000));
            }

            // The user field may be empty; the zero byte that follows terminates it in every case.
            string user = upper.String(Upper.CONFIG_PROXY_USER, 0);

            if (user != null)
            {
                buffer.AppendUtf8(user);
            }

            buffer.AppendByte(0);

            if (host != null)
            {
                buffer.AppendUtf8(host);
                buffer.AppendByte(0);
            }

            await next.Stream.WriteAsync(buffer, cancellationToken);

            buffer.Clear();
            // The reply is always eight bytes: version 0, status, port and address. Only the first
            // two bytes are checked.
            await next.Stream.ReadExactlyAsync(buffer.AllocMemory(0, 8), cancellationToken);

            if (buffer[0] != SOCKS4_REPLY_VERSION)
            {
                throw new FailException(CompletionCode.FAIL_PROTOCOL_ERROR, "Not a SOCKS4 response");
            }

            if (buffer[1] != SOCKS4_SUCCESS)
            {
                // Any status other than 90 is reported as permission denied.
                throw new FailException(CompletionCode.FAIL_PERMISSION_DENIED);
            }
        }

        public override EndPoint GetPeerEndpoint()
        {
            if (host != null)
            {
                return null;
            }

            if (ipAddress == null)
            {
                return null;
            }

            return new IPEndPoint(ipAddress, port);
        }

        public override Socket GetSocket()
        {
            return next.GetSocket();
        }

        public override async Task SendEofAsync(CancellationToken cancellationToken)
        {
            await next.SendEofAsync(cancellationToken);
        }
    }
}
