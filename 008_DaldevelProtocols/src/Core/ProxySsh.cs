/*
 * Tunnels a connection through an SSH server by opening a forwarding channel to the target over an
 * authenticated SSH session. The session goes either to the proxy or to a numbered jump host. The
 * first connect on an instance builds that session over the wrapped connection, while the copy
 * constructor reuses the session of an already connected instance so that several channels can
 * share one connection. The channel itself serves as the stream. Close closes this instance's
 * channel, and the wrapped connection is closed only when the session reports all of its channels
 * closed.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using static Daldevel.Protocols.Core.Ssh;

namespace Daldevel.Protocols.Core
{
    class ProxySsh : Connection
    {
        private Ssh.ForwardChannel channel;
        private string host;
        /// <summary>
        /// Configuration ids chosen by the constructor: proxy settings, or jump-host settings read
        /// at the jump index.
        /// </summary>
        private readonly int hostId;
        private IPAddress ipAddress;
        /// <summary>
        /// Index used for the configuration reads; it stays 0 for the main proxy.
        /// </summary>
        private readonly int index;
        private readonly bool isJumpHost;
        private readonly Connection next;
        private int port;
        private readonly int portId;
        private Ssh ssh;
        private readonly Upper upper;

        public ProxySsh(Connection next, Upper upper, int jumpIndex = -1)
        {
            this.next = next;
            this.upper = upper;

            if (jumpIndex < 0)
            {
                hostId = Upper.CONFIG_PROXY_HOST;
                portId = Upper.CONFIG_PROXY_PORT;
            }
            else
            {
                isJumpHost = true;
                index = jumpIndex;

                hostId = Upper.CONFIG_PROXY_JUMP_HOST;
                portId = Upper.CONFIG_PROXY_JUMP_PORT;
            }
        }

        /// <summary>
        /// Shares the session and wrapped connection of main. Because ssh is already set,
        /// ConnectAsync skips session setup and only opens a new channel.
        /// </summary>
        public ProxySsh(ProxySsh main)
        {
            next = main.next;
            upper = main.upper;

            if (main.ssh == null)
            {
                throw new FailException(CompletionCode.FAIL, "main must already be connected");
            }

            ssh = main.ssh;
        }

        public override bool Connected
        { 
            get
            {
                if (ssh is null || channel == null)
                {
                    return false;
                }

                // A channel that has reached end of file counts as disconnected even though the
                // session may still be alive.
                if (channel.IsEof())
                {
                    return false;
                }

                return true;
            }
        }

        public override Stream Stream => channel ?? throw new FailException(CompletionCode.FAIL_NOT_CONNECTED);

        public override void Close()
        {
            if (ssh == null || channel == null)
            {
                return;
            }

            // Close forward channel
            channel.RequestCloseAsync().GetAwaiter().GetResult();

            // Close underlying connection if last forward channel closed
            if (ssh.IsAllChannelClosed())
            {
                next.Close();
            }
        }

        private async Task ConnectAsync(CancellationToken cancellationToken)
        {
            if (ssh == null)
            {
                string proxyHost = upper.String(hostId, index);

                if (string.IsNullOrEmpty(proxyHost))
                {
                    throw new FailException(CompletionCode.FAIL_INVALID_ARG, "No host provided");
                }

                int proxyPort = (int)upper.Value(portId, index);

                await next.ConnectAsync(proxyHost, proxyPort, NetworkFamilyHint.IPV_ANY, cancellationToken);

                // If session setup fails, the half-built session is dropped and the wrapped
                // connection closed, so a later connect starts again from scratch.
                try
                {
                    ssh = new Ssh(proxyHost, proxyPort, next.Stream, upper, false);
                    await ssh.ConnectAsync();

                    // Credentials are looked up under the jump-proxy or the proxy configuration,
                    // together with the index.
                    await ssh.AuthenticateUserAsync(isJumpHost ? SshTransport.CONFIG_JUMP_PROXY : SshTransport.CONFIG_PROXY, index);
                    ssh.StartProcessLoop();
                }
                catch
                {
                    ssh = null;
                    next.Close();
                    throw;
                }
            }

            // Each connect opens its own channel on the session, whether the session was just
            // built or shared.
            channel = ssh.NewForwardChannel();

            // Should be allowed by server configuration (AllowTcpForwarding)
            // https://man.openbsd.org/sshd_config#AllowTcpForwarding
            await channel.RequestOpenAsync(host ?? string.Empty, port, "SshConnection", 5000);

            // https://www.ietf.org/archive/id/draft-ietf-secsh-connect-25.txt "6.1. Opening a Channel" 
            if (await channel.GetResult(cancellationToken) == 0)
            {
                // The channel result is 0 when the server rejects the open.
                throw new FailException(CompletionCode.FAIL, "Error opening channel");
            }
        }

        // IPV_ANY does resolution client-side as data for IPV6 support is needed in Channel class - See SSH_MSG_CHANNEL_OPEN

        public override async Task ConnectAsync(string host, int port, NetworkFamilyHint familyHint, CancellationToken cancellationToken)
        {
            // An instance carries only one channel, so a second connect on the same instance is
            // rejected.
            if (channel is not null)
            {
               throw new FailException(CompletionCode.FAIL_ALREADY_CONNECTED);
            }

            ipAddress = null;
            this.host = null;

            this.port = port;

            // Jump hosts never resolve here, because 0 is never 1; the main proxy follows the IP
            // determination setting. A resolved address replaces the name, so the channel request
            // names the literal address.
            if ((isJumpHost ? 0 : upper.Value(Upper.CONFIG_PROXY_IP_DETERMINATION, 0)) == 1)
            {
                ipAddress = await host.GetIPAddressAsync(familyHint);
            }

            if (ipAddress == null)
            {
                this.host = host;
            }
            else
            {
                this.host = ipAddress.ToString();
            }

            await ConnectAsync(cancellationToken);
        }

        public override async Task ConnectAsync(EndPoint address, CancellationToken cancellationToken)
        {
            if (channel != null)
            {
                throw new FailException(CompletionCode.FAIL_ALREADY_CONNECTED);
            }

            if (address is IPEndPoint ipe)
            {
                ipAddress = ipe.Address;
                port = ipe.Port;

                // The channel request needs a string target, so the address is converted to its
                // text form.
                host = ipAddress.ToString();
            }
            else
            {
                throw new FailException(CompletionCode.FAIL, "Unsupported EndPoint type");
            }
 
            await ConnectAsync(cancellationToken);
        }

        /// <summary>
        /// Unlike the other proxy classes, this one returns an endpoint whenever an address is
        /// known, because host is always set here.
        /// </summary>
        public override EndPoint GetPeerEndpoint()
        {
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
            if (ssh == null || channel == null)
            {
                return;
            }

            // Only this channel's sending side is ended; the session and any other channels are
            // unaffected.
            await channel.SendEofAsync();
        }
    }
}
