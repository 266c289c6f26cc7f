/*
 * Opens a connection through a SOCKS5 proxy in three steps over the wrapped connection: method
 * negotiation, optional username/password authentication, and a CONNECT request for the target.
 * Each step returns a SocksResult that names the next step. The private ConnectAsync chains the
 * steps and turns any outcome other than CONNECTED into a permission-denied failure. The public
 * ConnectAsync overloads store the target first, as an address or a host name, and the request
 * builder reads those fields. Once connected, the wrapped stream carries the tunnelled data
 * unchanged.
 */
using System.Text;
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace Daldevel.Protocols.Core
{
    class ProxySocks5 : Connection
    {
        /// <summary>
        /// Handshake states: AUTHENTICATE and CONNECT name the step to run next, FAIL and DENIED
        /// end the handshake, and CONNECTED is the only success.
        /// </summary>
        private enum SocksResult
        {
            FAIL,
            AUTHENTICATE,
            CONNECT,
            DENIED,
            CONNECTED
        }

        private const byte SOCKS5_VERSION = 0x5;

        private const int SOCKS5_METHOD_NO_AUTHENTICATION = 0;
        private const int SOCKS5_METHOD_USERNAME_PASSWORD = 2;
        private const int SOCKS5_METHOD_NO_MATCH = 255;

        private const int SOCKS5_COMMAND_CONNECT_METHOD = 1;

        private const int SOCKS5_ADDRESS_TYPE_IPV4 = 1;
        private const int SOCKS5_ADDRESS_TYPE_STRING = 3;
        private const int SOCKS5_ADDRESS_TYPE_IPV6 = 4;

        private const int SOCKS5_REPLY_SUCCESS = 0;

        private const int SOCKS5_USERNAME_PASSWORD_VERSION = 1;

        private string host;
        private IPAddress ipAddress;

        private readonly Connection next;
        private int port;
        private readonly Upper upper;

        public override bool Connected => next.Connected;

        public override Stream Stream => next.Stream;

        public ProxySocks5(Connection next, Upper upper)
        {
            this.next = next;
            this.upper = upper;
        }

        private async Task<SocksResult> AuthenticateAsync(CancellationToken cancellationToken)
        {
            if (upper.VerboseLevel > 1)
            {
                upper.LogVerbose("SOCKS5 authentication");
            }

            string proxyUser = upper.String(Upper.CONFIG_PROXY_USER, 0) ?? string.Empty;
            // The password is asked with echo off and the proxy host as context; a null answer
            // becomes an empty string.
            string proxyPassword = await upper.InteractiveStringAsync(Upper.CONFIG_PROXY_PASSWORD, "Password:", Interactive.Type.ECHO_OFF, upper.String(Upper.CONFIG_PROXY_HOST, 0) ?? string.Empty) ?? string.Empty;

            // When both user and password are empty, nothing is sent and DENIED ends the
            // handshake.
            if (string.IsNullOrEmpty(proxyUser) && string.IsNullOrEmpty(proxyPassword))
            {
                upper.LogMessage("No user nor password for SOCKS5 proxy authentication");
                return SocksResult.DENIED;
            }

            byte[] user = Encoding.UTF8.GetBytes(proxyUser);
            byte[] password = Encoding.UTF8.GetBytes(proxyPassword);

            WorkBuffer buffer = new WorkBuffer(100);

            buffer.AppendByte(SOCKS5_USERNAME_PASSWORD_VERSION);

            // Each field carries a one-byte length prefix; user "bob" is sent as 03 'b' 'o' 'b'.
            buffer.AppendByte((byte) user.Length);
            buffer.Append(user);

            buffer.AppendByte((byte) password.Length);
            buffer.Append(password);

            await next.Stream.WriteAsync(buffer, cancellationToken);

            buffer.Clear();
            // The server answers with two bytes: the subnegotiation version, then a status that
            // must be 0 for success.
            await next.Stream.ReadExactlyAsync(buffer.AllocMemory(0, 2), cancellationToken);

            if (buffer[0] != SOCKS5_USERNAME_PASSWORD_VERSION)
            {
                upper.LogMessage($"Unexpected SOCKS5 response: version {buffer[0]}");
                return SocksResult.FAIL;
            }

            if (buffer[1] == SOCKS5_REPLY_SUCCESS)
            {
                return SocksResult.CONNECT;
            }
            else
            {
                return SocksResult.DENIED;
            }
        }

        public override void Close()
        {
            next.Close();
        }

        private async Task ConnectAsync(CancellationToken cancellationToken)
        {
            string proxyHost = upper.String(Upper.CONFIG_PROXY_HOST, 0);

            if (string.IsNullOrEmpty(proxyHost))
            {
                throw new FailException(CompletionCode.FAIL_INVALID_ARG, "No host provided");
            }

            int proxyPort = (int)upper.Value(Upper.CONFIG_PROXY_PORT, 0);

            if (upper.VerboseLevel > 1)
            {
                upper.LogVerbose($"Connecting to SOCKS5 proxy {proxyHost}:{proxyPort}");
            }

            await next.ConnectAsync(proxyHost, proxyPort, NetworkFamilyHint.IPV_ANY, cancellationToken);

            // Each step runs only if the previous one pointed to it: AUTHENTICATE leads to
            // AuthenticateAsync, and CONNECT leads to the connect request.
            SocksResult result = await NegotiateAuthenticationAsync(cancellationToken);

            if (result == SocksResult.AUTHENTICATE)
            {
                result = await AuthenticateAsync(cancellationToken);
            }

            if (result == SocksResult.CONNECT)
            {
                result = await ConnectThroughProxyAsync(cancellationToken);
            }

            if (result != SocksResult.CONNECTED)
            {
                throw new FailException(CompletionCode.FAIL_PERMISSION_DENIED, "SOCKS5 connection failed");
            }
        }

        public override async Task ConnectAsync(EndPoint address, CancellationToken cancellationToken)
        {
            if (address is IPEndPoint ipe)
            {
                ipAddress = ipe.Address;
                port = ipe.Port;
                host = null;

                await ConnectAsync(cancellationToken);
            }
            else
            {
                // Only IP endpoints are accepted, and the address family decides later which
                // address type is sent.
                throw new FailException(CompletionCode.FAIL, "Unsupported EndPoint type");
            }
        }

        public override async Task ConnectAsync(string host, int port, NetworkFamilyHint familyHint, CancellationToken cancellationToken)
        {
            ipAddress = null;
            this.host = null;

            this.port = port;

            // Resolution uses the caller's family hint. If it returns null or is skipped, the name
            // is sent so the proxy resolves it.
            if (upper.Value(Upper.CONFIG_PROXY_IP_DETERMINATION, 0) == 1)
            {
                ipAddress = await host.GetIPAddressAsync(familyHint);
            }

            if (ipAddress == null)
            {
                this.host = host;
            }

            await ConnectAsync(cancellationToken);
        }

        /// <summary>
        /// Sends version, command, a reserved byte, the address in one of three forms and the port,
        /// then reads a reply of variable length.
        /// </summary>
        private async Task<SocksResult> ConnectThroughProxyAsync(CancellationToken cancellationToken)
        {
            if (upper.VerboseLevel > 1)
            {
                upper.LogVerbose("SOCKS5 connection");
            }

            WorkBuffer buffer = new WorkBuffer(100);

            buffer.AppendByte(SOCKS5_VERSION);
            buffer.AppendByte(SOCKS5_COMMAND_CONNECT_METHOD);

            // RESERVED
            buffer.AppendByte(0);

            if (host != null)
            {
                buffer.AppendByte(SOCKS5_ADDRESS_TYPE_STRING);
                // The length byte counts UTF-8 bytes rather than characters, so a name with
                // multibyte characters has a larger length than its character count.
                buffer.AppendByte((byte)host.Utf8Size());
                buffer.AppendUtf8(host);
            }
            else
            {
                if (ipAddress == null)
                {
                    throw new FailException(CompletionCode.FAIL_INVALID_ARG, "No host or IP address provided");
                }

                if (ipAddress.AddressFamily == AddressFamily.InterNetwork)
                {
                    buffer.AppendByte(SOCKS5_ADDRESS_TYPE_IPV4);
                    buffer.Append(ipAddress.GetAddressBytes());
                }
                else
                {
                    buffer.AppendByte(SOCKS5_ADDRESS_TYPE_IPV6);
                    buffer.Append(ipAddress.GetAddressBytes());
                }
            }

            buffer.AppendShortNetworkOrder((short) port);

            await next.Stream.WriteAsync(buffer, cancellationToken);

            buffer.Clear();
            // Reads version, reply code, reserved byte, address type and the first address byte;
            // for a name reply, that fifth byte is the name length.
            await next.Stream.ReadExactlyAsync(buffer.AllocMemory(0, 5), cancellationToken);

            if (buffer[0] != SOCKS5_VERSION)
            {
                upper.LogMessage("Not a SOCKS5 response");
                return SocksResult.FAIL;
            }

            // REP
            if (buffer[1] != SOCKS5_REPLY_SUCCESS)
            {
                return SocksResult.FAIL;
            }

            int bytesLeft = 0;

            // bytesLeft is the total reply length: four fixed bytes, then the address, then two
            // port bytes. IPv4 gives 4 + 4 + 2 = 10, IPv6 gives 4 + 16 + 2 = 22, and a name of
            // length 9 gives 5 + 9 + 2 = 16.
            switch (buffer[3])
            {
                case SOCKS5_ADDRESS_TYPE_STRING:
                    bytesLeft = buffer[4] + 7;
                    break;

                case SOCKS5_ADDRESS_TYPE_IPV4:
                    bytesLeft = 10;
                    break;

                case SOCKS5_ADDRESS_TYPE_IPV6:
                    bytesLeft = 22;
                    break;
            }

            // The rest of the reply is read after the first five bytes, so the bound address is
            // consumed before any tunnel data.
            await next.Stream.ReadExactlyAsync(buffer.AllocMemory(5, bytesLeft - 5), cancellationToken);

            return SocksResult.CONNECTED;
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

        private async Task<SocksResult> NegotiateAuthenticationAsync(CancellationToken cancellationToken)
        {
            if (upper.VerboseLevel > 1)
            {
                upper.LogVerbose("SOCKS5 authentication negotiation");
            }

            // Username/password is offered only when a user is configured; otherwise the request
            // lists the no-authentication method alone.
            bool noUser = string.IsNullOrEmpty(upper.String(Upper.CONFIG_PROXY_USER, 0));

            WorkBuffer buffer = new WorkBuffer(100);

            buffer.AppendByte(SOCKS5_VERSION);

            if (noUser)
            {
                // The count byte gives the number of method bytes that follow.
                buffer.AppendByte(0x1);
                buffer.AppendByte(SOCKS5_METHOD_NO_AUTHENTICATION);
            }
            else
            {
                buffer.AppendByte(0x2);
                buffer.AppendByte(SOCKS5_METHOD_NO_AUTHENTICATION);
                buffer.AppendByte(SOCKS5_METHOD_USERNAME_PASSWORD);
            }

            await next.Stream.WriteAsync(buffer, cancellationToken);

            buffer.Clear();
            await next.Stream.ReadExactlyAsync(buffer.AllocMemory(0, 2), cancellationToken);

            if (buffer[0] != SOCKS5_VERSION)
            {
                upper.LogMessage($"Unexpected SOCKS5 response: version {buffer[0]}");
                return SocksResult.FAIL;
            }

            // The server's choice decides the next step: 2 leads to authentication, 0 goes
            // straight to connect, and 255 or any other value fails.
            switch (buffer[1])
            {
                case SOCKS5_METHOD_USERNAME_PASSWORD:
                    return SocksResult.AUTHENTICATE;

                case SOCKS5_METHOD_NO_AUTHENTICATION:
                    if (upper.VerboseLevel > 1)
                    {
                        upper.LogVerbose("SOCKS5 no authentication required");
                    }
                    return SocksResult.CONNECT;

                case SOCKS5_METHOD_NO_MATCH:
                    upper.LogMessage("No matching authentication method");
                    return SocksResult.FAIL;

                default:
                    upper.LogMessage($"Unexpected SOCKS5 response: method {buffer[1]}");
                    return SocksResult.FAIL;
            }
        }

        public override async Task SendEofAsync(CancellationToken cancellationToken)
        {
            await next.SendEofAsync(cancellationToken);
        }
    }
}
