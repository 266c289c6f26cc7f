/*
 * Tunnels a connection through an HTTP proxy using the CONNECT method. It opens the wrapped
 * connection to the configured proxy, sends a CONNECT request naming the target host and port, and
 * reads the proxy's reply header. After that it passes the wrapped stream through unchanged. The
 * public ConnectAsync overloads first store the target in the host, ipAddress and port fields,
 * which the proxy exchange and the request builder read later. A refused request is retried up to
 * three more times, each time on a fresh proxy connection with a newly asked password.
 */
using Daldevel.Protocols.Core;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace Daldevel.Protocols.Core
{
    // https://datatracker.ietf.org/doc/html/rfc9110#name-connect  
    class ProxyHttp : Connection
    {
        /// <summary>
        /// Outcome of one CONNECT exchange, as ReceiveReply derives it from the reply status code.
        /// </summary>
        private enum Result
        {
            Connected,
            PermissionDenied,
            Fail,
        }

        /// <summary>
        /// Target name, set only when the name itself is sent to the proxy; null when the target is
        /// held as an address in ipAddress.
        /// </summary>
        private string host;
        private IPAddress ipAddress;

        private readonly Connection next;
        private int port;
        private readonly Upper upper;
        /// <summary>
        /// Proxy user, read again at the start of each proxy exchange; SendRequestAsync uses it to
        /// decide whether to add Proxy-Authorization.
        /// </summary>
        private string user;

        /// <summary>
        /// State and stream come from the wrapped connection, because once the CONNECT reply is
        /// read the proxy relays bytes with no extra framing.
        /// </summary>
        public override bool Connected => next.Connected;

        public override Stream Stream => next.Stream;

        public ProxyHttp(Connection next, Upper upper)
        {
            this.next = next;
            this.upper = upper;
        }

        public override void Close()
        {
            next.Close();
        }

        public async Task ConnectAsync(CancellationToken cancellationToken)
        {
            // The proxy host is required, and a missing one fails before any network activity.
            string proxyHost = upper.String(Upper.CONFIG_PROXY_HOST, 0) ?? throw new FailException(CompletionCode.FAIL_INVALID_ARG);
            int proxyPort = (int)upper.Value(Upper.CONFIG_PROXY_PORT, 0);

            if (upper.VerboseLevel > 1)
            {
                upper.LogVerbose($"Connecting to HTTP proxy {proxyHost}:{proxyPort}");
            }

            // The wrapped connection goes to the proxy, not the target; the target is named only
            // inside the CONNECT request.
            await next.ConnectAsync(proxyHost, proxyPort, NetworkFamilyHint.IPV_ANY, cancellationToken);

            await ConnextThroughProxyAsync(cancellationToken);
        }

        public override async Task ConnectAsync(string host, int port, NetworkFamilyHint hint, CancellationToken cancellationToken)
        {
            // Both target fields are reset so that values from an earlier call cannot carry over.
            ipAddress = null;
            this.host = null;

            this.port = port;

            // With the IP determination setting at 1, the name is resolved here and the proxy
            // receives an address. Otherwise, or when resolution returns null, the proxy receives
            // the name and resolves it itself.
            if (upper.Value(Upper.CONFIG_PROXY_IP_DETERMINATION, 0) == 1)
            {
                ipAddress = await host.GetIPAddressAsync(NetworkFamilyHint.IPV_ANY);
            }

            if (ipAddress == null)
            {
                this.host = host;
            }

            await ConnectAsync(cancellationToken);
        }

        public override async Task ConnectAsync(EndPoint address, CancellationToken cancellationToken)
        {
            // Any address family is accepted; IPv6 addresses are bracketed later when the request
            // target is built.
            if (address is not IPEndPoint ipe)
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
                upper.LogVerbose("Attempting HTTP proxy connection");
            }

            // Reading the user here means each exchange, including the retries, sees the current
            // configuration.
            user = upper.String(Upper.CONFIG_PROXY_USER, 0);
            string host;

            if (this.host == null)
            {
                // An IPv6 address is bracketed in the request target and the Host header (RFC 9110, 7.2)
                host = ipAddress.AddressFamily == AddressFamily.InterNetworkV6 ? $"[{ipAddress}]" : ipAddress.ToString();
            }
            else
            {
                host = this.host;
            }

            // We will use the HTTP Basic scheme for Proxy-Authorization (https://datatracker.ietf.org/doc/html/rfc9110#name-basic)
            // Avoid asking the user for a password until necessary
            bool hasPassword = upper.HasString(Upper.CONFIG_PROXY_PASSWORD, 0);

            // The first attempt includes a password only if one is already stored, so no prompt
            // appears for a proxy that needs no password.
            await SendRequestAsync(host, hasPassword, cancellationToken);

            if (await ReceiveReply(cancellationToken) == Result.Connected)
            {
                return;
            }
            
            // A stored password that got a 401, 403 or 407 reply is reported before asking again.
            if (hasPassword)
            {
                upper.LogMessage("Provided password for HTTP proxy is refused");
            }

            // We might still need to get a password
            for (int i = 0; i < 3; i++)
            {
                // Clearing the stored password makes SendRequestAsync, called with needsPassword
                // set to true, prompt for a new one.
                upper.ResetString(Upper.CONFIG_PROXY_PASSWORD, 0);

                // The proxy may close the connection after refusing: ask again on a new one.
                next.Close();
                // Reconnects using the same proxy settings that the first attempt read.
                await next.ConnectAsync(upper.String(Upper.CONFIG_PROXY_HOST, 0), (int)upper.Value(Upper.CONFIG_PROXY_PORT, 0), NetworkFamilyHint.IPV_ANY, cancellationToken);
                await SendRequestAsync(host, true, cancellationToken);
                if (await ReceiveReply(cancellationToken) == Result.Connected)
                {
                    return;
                }
            }

            // Reached only when the first attempt and all three retries end in PermissionDenied;
            // every other failing status has already thrown inside ReceiveReply.
            throw new FailException(CompletionCode.FAIL_PERMISSION_DENIED, "Too many failed attempt on HTTP proxy connection");
        }

        public override EndPoint GetPeerEndpoint()
        {
            // Only a target given as an address yields an endpoint; for a name passed to the
            // proxy, no address is known locally.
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

        /// <summary>
        /// Reads the reply header up to its empty line and classifies the status code. It then
        /// consumes any body that Content-Length announces, so the next byte read belongs to the
        /// tunnel.
        /// </summary>
        private async Task<Result> ReceiveReply(CancellationToken cancellationToken)
        {
            List<string> headerLines = new();

            // HTTP header lines
            while (true)
            {
                string line = await ReadLineAsync(cancellationToken);

                // An empty line ends the header. ReadLineAsync also returns an empty string when
                // the stream ends with no bytes pending, so the loop stops there too.
                if (string.IsNullOrEmpty(line))
                {
                    break;
                }

                headerLines.Add(line);
            }

            // HTTP status line  
            // https://datatracker.ietf.org/doc/html/rfc9110#name-status-line  
            if (headerLines.Count < 1)
            {
                throw new FailException(CompletionCode.FAIL_PROTOCOL_ERROR, "No line found for HTTP reply header");
            }

            // The code must be three digits and followed by whitespace, for example "HTTP/1.1 200
            // Connection established"; group 1 captures "200".
            Match match = Regex.Match(headerLines[0], @"^HTTP\/\d+\.\d+\s+(\d{3})\s+.*$");

            if (!match.Success)
            {
                throw new FailException(CompletionCode.FAIL_PROTOCOL_ERROR, "Incorrect HTTP reply status line");
            }

            string status = match.Groups[1].Value;

            Result result;

            // https://datatracker.ietf.org/doc/html/rfc9110#name-status-codes
            if (status[0] == '2')
            {
                result = Result.Connected;
            }
            else
            {
                // Redirects and 404 or 410 mean the target is unreachable. 401, 403 and 407 allow
                // a retry with credentials. 405 and 501 mean CONNECT is unsupported. 400 means a
                // bad request, and anything else is a general failure.
                if (status[0] == '3' || status == "404" || status == "410")
                {
                    throw new FailException(CompletionCode.FAIL_PATH_DOES_NOT_EXIST);
                }
                else if (status == "401" || status == "403" || status == "407")
                {
                    result = Result.PermissionDenied;
                }
                else if (status == "405" || status == "501")
                {
                    throw new FailException(CompletionCode.FAIL_NOT_IMPLEMENTED);
                }
                else if (status == "400")
                {
                    throw new FailException(CompletionCode.FAIL_INVALID_ARG);
                }
                else
                {
                    throw new FailException(CompletionCode.FAIL);
                }
            }

            // Skipping content, if any
            int contentLength = 0;

            for (int i = 1; i < headerLines.Count; i++)
            {
                string line = headerLines[i];

                // https://datatracker.ietf.org/doc/html/rfc9112#name-message-body-length  
                if (line.StartsWith("content-length:", StringComparison.OrdinalIgnoreCase))
                {
                    string value = line;
                    // The prefix "content-length:" is 15 characters long, so the rest is trimmed
                    // and parsed; "Content-Length: 12" gives 12. If the header appears more than
                    // once, the later value wins.
                    contentLength = int.Parse(value.Substring(15, value.Length - 15).Trim());
                }
            }

            if (contentLength > 0)
            {
                // The buffer is capped at 4096 bytes and reused for each read; a length of 5000 is
                // read as 4096 bytes and then 904.
                byte[] bytes = new Byte[Math.Min(contentLength, 4096)];

                while (contentLength > 0)
                {
                    int count = Math.Min(contentLength, bytes.Length);
                    await next.Stream.ReadExactlyAsync(bytes.AsMemory(0, count), cancellationToken);
                    contentLength -= count;
                }
            }

            return result;
        }

        // Read one line, byte by byte: the bytes after the reply's header belong to the tunnelled connection.
        private async Task<string> ReadLineAsync(CancellationToken cancellationToken)
        {
            List<byte> line = new();
            byte[] one = new byte[1];

            // The loop stops at LF or when a read returns zero at end of stream. The LF is not
            // kept, and a trailing CR is removed after decoding.
            while (await next.Stream.ReadAsync(one, cancellationToken) == 1 && one[0] != '\n')
            {
                line.Add(one[0]);
            }

            return Encoding.UTF8.GetString(line.ToArray()).TrimEnd('\r');
        }

        public override async Task SendEofAsync(CancellationToken cancellationToken)
        {
            await next.SendEofAsync(cancellationToken);
        }

        /// <summary>
        /// Builds the whole request in one buffer: the CONNECT line, a matching Host header, an
        /// optional Basic Proxy-Authorization header, and the blank line that ends the header.
        /// </summary>
        private async Task SendRequestAsync(string host, bool needsPassword, CancellationToken cancellationToken)
        {
            WorkBuffer request = new WorkBuffer(100);

            request.AppendUtf8($"CONNECT {host}:{port} HTTP/1.1\r\n");

            // "The Host header, which MUST be included in all HTTP/1.1 requests" (https://datatracker.ietf.org/doc/html/rfc9112#name-request-target)
            // "Otherwise the origin server’s host:port." (https://datatracker.ietf.org/doc/html/rfc9110#name-connect)
            request.AppendUtf8($"Host: {host}:{port}\r\n");

            if (!string.IsNullOrEmpty(user) || needsPassword)
            {
                // Credentials take the form "user:password". With no user the string starts with
                // the colon, and without needsPassword the part after the colon stays empty.
                var credentials = (user ?? string.Empty) + ":";

                if (needsPassword)
                {
                    // The prompt is marked optional and is given the target host as context.
                    credentials += await upper.InteractiveStringAsync(Upper.CONFIG_PROXY_PASSWORD, "Password:", Interactive.Type.OPTIONAL, host);
                }

                request.AppendUtf8("Proxy-Authorization: Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(credentials)) + "\r\n");
            }

            request.AppendUtf8("\r\n");

            await next.Stream.WriteAsync(request, cancellationToken);
        }
    }
}
