/*
 * Runs one SSH client session and everything attached to it. It opens the network connection,
 * performs the SSH handshake and user authentication, opens a shell or command channel wired to
 * the terminal, and hosts local, dynamic (SOCKS4/5) and remote port forwarding, agent forwarding,
 * X11 forwarding and an optional monitoring channel. Connect starts DoSessionAsync on the thread
 * pool, and DoSessionAsync calls OpenChannelsAsync, which starts fire-and-forget loops that share
 * the ssh object, the upper cancellation sources and the x11 fields. DoSessionAsync then waits for
 * the shell loop, cancellation or the SSH process loop to end, and shuts down through
 * DisconnectAsync.
 */
using System;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.Text;
using System.Text.RegularExpressions;

namespace Daldevel.Protocols.Core
{
    /// <summary>
    /// Owns the session state (the ssh object, session channel, background tasks and X11 settings)
    /// and reports progress, logs and results only through the Upper callbacks.
    /// </summary>
    class SshClient
    {
        /// <summary>
        /// Describes one forwarding rule. Host and Port are the local side and RemoteHost and
        /// RemotePort the far side. A null RemoteHost marks a dynamic SOCKS listener whose target
        /// is learned per connection.
        /// </summary>
        class Tunnel
        {
            public string Host { get; private set; }
            public int Port { get; private set; }
            public string RemoteHost { get; private set; }
            public int RemotePort { get; private set; }

            /// <summary>
            /// The remote side defaults to null and 0, which is how OpenChannelsAsync builds the
            /// 'D' (SOCKS) tunnels.
            /// </summary>
            public Tunnel(string host, int port, string remoteHost = null, int remotePort = 0)
            {
                Host = host;
                Port = port;
                RemoteHost = remoteHost;
                RemotePort = remotePort;
            }

            /// <summary>
            /// A shallow copy is enough because every member is a string or an int.
            /// </summary>
            public Tunnel Clone()
            {
                return (Tunnel)MemberwiseClone();
            }
        }

        /// <summary>
        /// SOCKS4 protocol values: the version byte, the CONNECT command code, and the reply codes
        /// 90 (granted) and 91 (rejected).
        /// </summary>
        const byte SOCKS4_VERSION = 4;
        const int SOCKS4_CONNECT = 1;
        const int SOCKS4_SUCCESS = 90;
        const int SOCKS4_FAIL = 91;

        /// <summary>
        /// SOCKS5 protocol values from the method-selection, request and reply messages.
        /// SOCKS5_METHOD_INVALID (0xff) also serves below as a one-byte mask when the port is
        /// written.
        /// </summary>
        const byte SOCKS5_VERSION = 5;
        const int SOCKS5_METHOD_NO_AUTHENTICATION = 0;
        const int SOCKS5_METHOD_USERNAME_PASSWORD = 2;
        const int SOCKS5_METHOD_INVALID = 0xff;
        const int SOCKS5_COMMAND_CONNECT_METHOD = 1;
        const int SOCKS5_ADDRESS_TYPE_IPV4 = 1;
        const int SOCKS5_ADDRESS_TYPE_STRING = 3;
        const int SOCKS5_ADDRESS_TYPE_IPV6 = 4;
        const byte SOCKS5_SUCCESS = 0;
        const byte SOCKS5_FAIL = 1;

        /// <summary>
        /// Holds only the remote forwardings the server accepted, so DisconnectAsync cancels
        /// exactly those. It starts empty so that DisconnectAsync's loop does nothing when no 'R'
        /// tunnel was set up.
        /// </summary>
        Tunnel[] remoteTunnels = Array.Empty<Tunnel>();
        readonly ITerminalLink terminal;
        readonly Upper upper;

        /// <summary>
        /// Set in DoSessionAsync from upper values. The agent and X11 listen loops check these
        /// flags and refuse channels the server opens when the matching flag is false.
        /// </summary>
        bool isAgentForwarding;
        bool isX11Forwarding;
        /// <summary>
        /// Set only when the monitoring command started or a parser terminal exists.
        /// DisconnectAsync awaits each task and then clears it.
        /// </summary>
        Task monitoringTask;
        Task terminalTask;

        // X11 forwarding variables, set when applicable
        string x11Host;
        /// <summary>
        /// Filled by RequestX11Async and read by DoX11TunnelListenLoopAsync, which uses the host,
        /// display number or socket path to reach the local X server.
        /// </summary>
        string x11DisplayName;
        int x11DisplayNumber;
        /// <summary>
        /// The pseudo cookie is the random value sent to the server. The real cookie comes from the
        /// X authority file and is swapped in before data reaches the local X server. When no
        /// authority file is used, the real cookie stays null and no swap happens.
        /// </summary>
        byte[] x11PseudoCookie;
        byte[] x11RealCookie;
        int x11ScreenNumber;

        /// <summary>
        /// Created in DoSessionAsync. ExecuteAsync returns an empty string while it is still null.
        /// </summary>
        Ssh ssh;
        /// <summary>
        /// The channel that SendBreak and SendSignal target. It is assigned only after the shell or
        /// command request succeeded.
        /// </summary>
        Ssh.SessionChannel sessionChannel;

        public SshClient(ITerminalLink terminal, Upper upper)
        {
            this.terminal = terminal;
            this.upper = upper;
        }

        /// <summary>
        /// Cleanup follows a fixed order. Remote forwardings are cancelled first, one request and
        /// one reply at a time, while the connection is still usable. Then upper.Graceful is
        /// cancelled, the monitoring and shell tasks are awaited so they can send their close
        /// messages, and only then is the SSH connection closed.
        /// </summary>
        async Task DisconnectAsync(Ssh ssh)
        {
            if (upper.VerboseLevel > 1)
            {
                upper.LogVerbose("Disconnection in progress");
            }

            upper.Disconnecting();

            // Remove remote tunnels
            foreach (var tunnel in remoteTunnels)
            {
                // Passing true turns the request into a cancellation of the forwarding. Its reply
                // is dequeued right away so that replies to later global requests stay paired with
                // their own request.
                await ssh.RequestRemoteForwardingAsync(true, tunnel.RemoteHost, tunnel.RemotePort).ConfigureAwait(false);
                await ssh.globalRequestSuccess.DequeueAsync(upper.Cancel.Token).ConfigureAwait(false);
            }

            upper.Graceful.Cancel();

            if (monitoringTask != null)
            {
                // Awaiting here surfaces any exception the monitoring loop rethrew. DoSessionAsync
                // ignores an IOException from this path and reports any other exception through
                // SendResult.
                await monitoringTask.ConfigureAwait(false);
                monitoringTask = null;
            }

            if (terminalTask != null)
            {
                await terminalTask.ConfigureAwait(false);
                terminalTask = null;
            }

            await ssh.CloseAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Accepts agent channels that the server opens and gives each one its own request loop.
        /// All these loops share one AsyncMutex, so only one KeyChain request runs at a time. Any
        /// exception, including cancellation, ends the loop; it is logged only above verbose level
        /// 2.
        /// </summary>
        async Task DoAgentTunnelListenLoopAsync(Ssh ssh, Upper upper)
        {
            try
            {
                var mutex = new AsyncMutex();

                while (!upper.Cancel.Token.IsCancellationRequested)
                {
                    Ssh.ForwardChannel channel = await ssh.NewAgentTunnel.DequeueAsync(upper.Cancel.Token).ConfigureAwait(false);

                    // Each channel is refused when agent forwarding was not enabled for this
                    // session. The open-failure reply still has to be sent so the server is not
                    // left waiting for an answer.
                    if (!isAgentForwarding)
                    {
                        upper.LogMessage("No agent forwarding requested, refusing new channel");
                        await ssh.RespondOpenFailureAsync(channel.remoteId, Ssh.SSH_OPEN_ADMINISTRATIVELY_PROHIBITED).ConfigureAwait(false);
                        continue;
                    }

                    await ssh.RespondOpenConfirmationAsync(channel).ConfigureAwait(false);
                    // Not awaited, so several agent connections can run while this loop keeps
                    // accepting new ones.
                    _ = DoAgentTunnelLoopAsync(ssh, channel, mutex, upper);
                }
            }
            catch (Exception e)
            {
                if (upper.VerboseLevel > 2)
                {
                    upper.LogMessage("Agent tunnel listen loop: " + e.Message);
                }
            }
        }

        /// <summary>
        /// Handles agent messages that each start with a 4-byte length. The loop reads the length
        /// into bytes 0..3 and the body after it, asks the key chain for a reply while holding the
        /// shared mutex, and writes the reply back. It repeats until cancellation or an error.
        /// </summary>
        static async Task DoAgentTunnelLoopAsync(Ssh ssh, Ssh.ForwardChannel channel, AsyncMutex mutex, Upper upper)
        {
            try
            {
                var buffer = new WorkBuffer(100);

                while (!upper.Cancel.Token.IsCancellationRequested)
                {
                    Memory<byte> mem = buffer.AllocMemory(0, 4);

                    await channel.ReadExactlyAsync(mem, upper.Cancel.Token).ConfigureAwait(false);

                    // The length prefix is decoded from the first four bytes. The body then goes
                    // at offset 4, so buffer.Memory[4..] is exactly one request.
                    int length = buffer.Span.Unpack32(0);

                    // A request above 1,000,000 bytes, or a negative length from a high bit being
                    // set, closes the channel instead of allocating that much.
                    if (length > 1000000 || length < 0)
                    {
                        upper.LogMessage($"Agent request is too big: {length} bytes");
                        await channel.RequestCloseAsync().ConfigureAwait(false);
                        break;
                    }

                    mem = buffer.AllocMemory(4, length);
                    await channel.ReadExactlyAsync(mem, upper.Cancel.Token).ConfigureAwait(false);

                    WorkBuffer response;

                    try
                    {
                        await mutex.LockAsync().ConfigureAwait(false);
                        response = await ssh.KeyChain.ReplyFromRequestAsync(buffer.Memory[4..]).ConfigureAwait(false);
                        // A null reply is treated as unanswerable and closes the channel, which
                        // ends the loop.
                        if (response == null)
                        {
                            await channel.RequestCloseAsync().ConfigureAwait(false);
                            break;
                        }
                        await channel.WriteAsync(response.Memory).ConfigureAwait(false);
                    }
                    finally
                    {
                        // The unlock sits in finally so that a failing key-chain call or write
                        // cannot leave the other agent channels blocked on the mutex.
                        mutex.Unlock();
                    }
                }
            }
            catch (Exception e)
            {
                if (upper.VerboseLevel > 2)
                {
                    upper.LogMessage("Agent tunnel loop: " + e.Message);
                }
            }

            if (upper.VerboseLevel > 1)
            {
                upper.LogVerbose("Agent forwarding tunnel closed");
            }
        }

        /// <summary>
        /// Reads the output of the remote monitoring command, lets Monitoring.ParseData consume
        /// complete reports from the front of the buffer, and pushes each parsed state to
        /// upper.Monitoring. Bytes that are not yet consumed stay in the buffer and the next read
        /// appends to them.
        /// </summary>
        static async Task DoMonitoringLoopAsync(Ssh.Channel channel, Upper upper)
        {
            var buffer = new WorkBuffer(1000);
            Monitoring monitoring = new Monitoring();

            try
            {
                while (true)
                {
                    Memory<byte> mem = buffer.AvailableMemory();
                    // This read uses upper.Combined.Token. A cancellation while upper.Cancel is
                    // not set is treated as the normal stop signal and falls through to the close
                    // steps below.
                    int n = await channel.ReadAsync(mem, upper.Combined.Token).ConfigureAwait(false);
                    if (n == 0)
                    {
                        break;
                    }

                    buffer.AvailableCommit(n);

                    int used = monitoring.ParseData(buffer.Span);

                    // A zero count means no full report is available yet. Nothing is deleted and
                    // the next read adds more bytes.
                    if (used != 0)
                    {
                        buffer.Delete(0, used);
                        upper.Monitoring(monitoring);
                    }
                }
            }
            catch (OperationCanceledException)
            {
                if (upper.Cancel.IsCancellationRequested)
                {
                    // On a hard cancel the channel is not closed politely; the exception
                    // propagates to whoever awaits monitoringTask.
                    throw;
                }
            }
            catch (Exception e)
            {
                if (upper.VerboseLevel > 2)
                {
                    upper.LogMessage("Monitoring loop: " + e.Message);
                }
                // Errors other than cancellation are rethrown after logging, so awaiting
                // monitoringTask in DisconnectAsync raises them.
                throw;
            }

            // Calling close and send exit signal
            byte[] cmd = { 0x03 };
            // The byte 0x03 is the ASCII end-of-text code that a terminal sends for Ctrl-C. It is
            // written before the close request to end the remote while-true loop.
            await channel.WriteAsync(cmd).ConfigureAwait(false);
            await channel.RequestCloseAsync().ConfigureAwait(false);

            if (upper.VerboseLevel > 1)
            {
                upper.LogVerbose("Monitoring channel closed");
            }
        }

        /// <summary>
        /// Runs the whole session on the thread pool. It connects, authenticates, opens the
        /// channels and signals Connected, then waits, disconnects, and reports any exception
        /// through SendResult. The finally block runs on success and on failure alike. It detaches
        /// the terminal, closes the connection, signals Disconnected, and schedules a hard cancel
        /// so that every background loop that is still running stops.
        /// </summary>
        async Task DoSessionAsync(SftpLink? sftpLink)
        {
            // Null until GetConnection returns, which is why the finally block closes it with a
            // null-conditional call.
            Connection connection = null!;

            try
            {
                terminal.Init();

                if (upper.VerboseLevel > 0)
                {
                    upper.LogVerbose($"Starting SSH, verbose level: {upper.VerboseLevel}");
                }

                // A nonzero value enables the feature. These flags must be set before
                // OpenChannelsAsync, which reads them, and before the listen loops, which check
                // them for every incoming channel.
                isX11Forwarding = upper.Value(27) != 0;
                isAgentForwarding = upper.Value(21) != 0;
                
                connection = Ssh.GetConnection(upper);

                // HOST_NAME is the name given to the Ssh object, while HOST_ADDRESS is what the
                // socket actually connects to. Both must be present, otherwise the session aborts
                // with FAIL_ABORTED.
                string host = upper.String(CommonProperty.HOST_NAME);
                if (host == null)
                {
                    upper.LogMessage("No host provided");
                    throw new FailException(CompletionCode.FAIL_ABORTED);
                }

                int port = (int)upper.Value(CommonProperty.PORT);

                var networkFamilyHint = (NetworkFamilyHint)(int)upper.Value(CommonProperty.INTERNET_PROTOCOL);

                if (upper.VerboseLevel > 0)
                {
                    upper.LogVerbose($"Connecting to: {host}:{port} ({networkFamilyHint})");
                }

                string connectionHost = upper.String(CommonProperty.HOST_ADDRESS);
                if (connectionHost == null)
                {
                    upper.LogMessage("No host provided");
                    throw new FailException(CompletionCode.FAIL_ABORTED);
                }
                await connection.ConnectAsync(connectionHost, port, networkFamilyHint, upper.Cancel.Token).ConfigureAwait(false);

                ssh = new Ssh(host, port, connection.Stream, upper, false);

                await ssh.ConnectAsync().ConfigureAwait(false);
                // Authentication must finish before StartProcessLoop, and the process loop must be
                // running before channels are opened, because the results of the open requests are
                // read from it.
                await ssh.AuthenticateUserAsync(SshTransport.Main).ConfigureAwait(false);

                ssh.StartProcessLoop();

                // The SFTP side gets the ssh object only after authentication, so it can open its
                // own channels over the same connection.
                sftpLink?.Set(ssh);

                await OpenChannelsAsync(ssh).ConfigureAwait(false);

                upper.Connected();

                var processLoopTask = ssh.GetProcessLoopTask();

                if (terminalTask != null)
                {
                    // When a shell loop exists, the session ends when that loop ends or when the
                    // SSH process loop stops. Otherwise it ends on cancellation or when the
                    // process loop stops. Awaiting the finished task a second time rethrows its
                    // exception, so the outer catch reports it.
                    await (await Task.WhenAny(terminalTask, processLoopTask).ConfigureAwait(false)).ConfigureAwait(false);
                }
                else
                {
                    await (await Task.WhenAny(upper.WaitCancelAsync(), processLoopTask).ConfigureAwait(false)).ConfigureAwait(false);
                }

                try
                {
                    await DisconnectAsync(ssh).ConfigureAwait(false);

                    if (sftpLink != null)
                    {
                        // This is to make sure Sftp is really over before signaling our end
                        await sftpLink.WaitDisconnection().ConfigureAwait(false);
                    }
                }
                catch (IOException)
                {
                    // Connection was likely closed before we couold successfully quit
                }
            }
            catch (Exception e)
            {
                upper.SendResult(e);
            }
            finally
            {
                // Detaches the channel and the resize callback from the terminal so it stops
                // writing to a channel that is closing.
                terminal.SetServer(null, null);

                connection?.Close();

                upper.Disconnected();

                // Cancelling Graceful first lets loops on the combined token close politely. The
                // hard cancel 500 ms later ends anything still blocked, such as listen loops
                // waiting on upper.Cancel.Token.
                upper.Graceful.Cancel();
                upper.Cancel.CancelAfter(500);
            }
        }

        /// <summary>
        /// Handles connections that the server forwards from a remote listener. Each incoming
        /// channel is matched to a configured tunnel by the remote address and port it arrived on.
        /// The loop connects to that tunnel's local Host and Port and only then confirms the
        /// channel. This order means a local connection failure can still be reported to the server
        /// as SSH_OPEN_CONNECT_FAILED.
        /// </summary>
        static async Task DoRemoteTunnelListenAsync(Ssh ssh, Tunnel[] tunnels, Upper upper)
        {
            while (!upper.Cancel.Token.IsCancellationRequested)
            {
                var channel = await ssh.NewRemoteTunnel.DequeueAsync(upper.Cancel.Token).ConfigureAwait(false);

                upper.LogMessage($"New remote connection on: {channel.originatorAddress!}:{channel.originatorPort}");

                Tunnel tunnel = null;
                foreach (var t in tunnels)
                {
                    // The comparison is an exact string match. The address the server reports must
                    // equal the RemoteHost text used in the forwarding request, otherwise the
                    // channel is refused.
                    if (t.RemoteHost == channel.connectedAddress! && t.RemotePort == channel.connectedPort)
                    {
                        tunnel = t;
                        break;
                    }
                }

                if (tunnel == null)
                {
                    await ssh.RespondOpenFailureAsync(channel.remoteId, Ssh.SSH_OPEN_ADMINISTRATIVELY_PROHIBITED).ConfigureAwait(false);
                    continue;
                }

                TcpConnection connection;

                try
                {
                    connection = new TcpConnection();
                    await connection.ConnectAsync(tunnel.Host, tunnel.Port, NetworkFamilyHint.IPV_ANY, upper.Cancel.Token).ConfigureAwait(false);
                    await ssh.RespondOpenConfirmationAsync(channel).ConfigureAwait(false);
                }
                catch (Exception e)
                {
                    upper.LogMessage($"Failed local connection to {tunnel.Host}:{tunnel.Port} ({e.Message})");
                    await ssh.RespondOpenFailureAsync(channel.remoteId, Ssh.SSH_OPEN_CONNECT_FAILED).ConfigureAwait(false);
                    continue;
                }

                upper.LogMessage($"Successfully established connection {tunnel.Host}:{tunnel.Port} <- {tunnel.RemoteHost}:{tunnel.RemotePort}");
                // Relaying runs in the background so the loop can accept the next forwarded
                // connection at once.
                _ = DoTunnelAsync(tunnel, connection, channel, upper);
            }
        }

        /// <summary>
        /// Sends each terminal size taken from the queue as a resize request on the session
        /// channel. Any exception, including cancellation of upper.Combined, ends the loop
        /// silently.
        /// </summary>
        async Task DoResizeLoopAsync(AsyncFifo<(int, int)> queue, Ssh.SessionChannel channel, Upper upper)
        {
            try
            {
                while (true)
                {
                    var (w, h) = await queue.DequeueLastAsync(upper.Combined.Token).ConfigureAwait(false);
                    await channel.ResizeTerminalAsync(w, h).ConfigureAwait(false);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Reads shell output and hands it to the terminal parser. Bytes the parser does not
        /// consume are kept and the next read appends to them. The loop ends on end of stream from
        /// the server or on a cancellation of upper.Combined while upper.Cancel is not set. In both
        /// cases it completes normally, which lets DoSessionAsync move on to DisconnectAsync.
        /// </summary>
        async Task DoShellLoopAsync(Ssh.Channel channel, Upper upper)
        {
            try
            {
                try
                {
                    var buffer = new WorkBuffer(4000);

                    while (true)
                    {
                        Memory<byte> mem = buffer.AvailableMemory();

                        int n = await channel.ReadAsync(mem, upper.Combined.Token).ConfigureAwait(false);

                        if (n == 0)
                        {
                            // Session got closed remotely
                            break;
                        }

                        buffer.AvailableCommit(n);

                        int used = terminal.ParseData(buffer.Span);

                        // When the parser consumes nothing, for example because a sequence is
                        // split across reads, the buffer keeps everything and waits for more data.
                        if (used <= 0)
                        {
                            continue;
                        }

                        buffer.Delete(0, used);
                    }
                }
                catch (OperationCanceledException)
                {
                    if (upper.Cancel.IsCancellationRequested)
                    {
                        throw;
                    }
                }
            }
            finally
            {
                // The close request is sent however the loop ended, including on a hard cancel or
                // a read error.
                await channel.RequestCloseAsync().ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Reads the first byte from the local client to tell SOCKS5 from SOCKS4 and hands off to
        /// the matching handler. Each handler returns an open forward channel, or null if the
        /// server refused the target. An unknown version closes the connection and throws
        /// FAIL_PROTOCOL_ERROR.
        /// </summary>
        static async Task<Ssh.ForwardChannel?> DoSocksNegociationAsync(Ssh ssh, Connection connection, Tunnel tunnel, Upper upper)
        {
            // Works on a copy, so the Tunnel shared by every connection on the same listener is
            // never replaced or changed.
            tunnel = tunnel.Clone();

            byte[] buffer = new byte[1];

            await connection.Stream.ReadExactlyAsync(buffer).ConfigureAwait(false);

            if (buffer[0] == SOCKS5_VERSION)
            {
                return await DoSocks5NegociationAsync(ssh, connection, tunnel, upper).ConfigureAwait(false);
            }
            else if (buffer[0] == SOCKS4_VERSION)
            {
                return await DoSocks4NegociationAsync(ssh, connection, tunnel, upper).ConfigureAwait(false);
            }
            else
            {
                connection.Close();
                upper.LogMessage($"Unknown SOCKS version: {buffer[0]}, ending dynamic negotiation on {tunnel.Host}:{tunnel.Port}");
                throw new FailException(CompletionCode.FAIL_PROTOCOL_ERROR);
            }
        }

        /// <summary>
        /// Parses a SOCKS4 or SOCKS4a CONNECT request after its version byte. The layout is 1
        /// command byte, 2 port bytes (big-endian), 4 IPv4 bytes and a null-terminated user ID. The
        /// handler then opens the SSH forward channel and writes the 8-byte reply.
        /// </summary>
        static async Task<Ssh.ForwardChannel?> DoSocks4NegociationAsync(Ssh ssh, Connection connection, Tunnel tunnel, Upper upper)
        {
            var buffer = new WorkBuffer(100);

            // This will read the 1 byte command, 2 byte port and 4 byte address
            var mem = buffer.AllocMemory(0, 7);
            await connection.Stream.ReadExactlyAsync(mem, upper.Cancel.Token).ConfigureAwait(false);

            int type = buffer[0];
            if (type != SOCKS4_CONNECT)
            {
                upper.LogMessage($"Only CONNECT supported, ending dynamic negotiation on {tunnel.Host}:{tunnel.Port}");
                throw new FailException(CompletionCode.FAIL_PROTOCOL_ERROR);
            }

            // Port bytes 0x1F and 0x90 give 31*256 + 144 = 8080.
            int remotePort = (buffer[1] << 8) + buffer[2];
            string remoteHost = $"{buffer[3]}.{buffer[4]}.{buffer[5]}.{buffer[6]}";

            // An address of 0.0.0.x with x nonzero is the SOCKS4a marker: the real destination is
            // a host name sent after the user ID. The null makes the code below read that name.
            if (remoteHost.StartsWith("0.0.0") && buffer[6] > 0)
            {
                remoteHost = null;
            }

            buffer.Clear();
            // This consumes the user ID field, which is read up to its 0 terminator and then
            // discarded.
            await Helper.ReadUntilAsync(connection.Stream, buffer, 0, upper.Cancel.Token).ConfigureAwait(false);

            if (remoteHost == null)
            {
                buffer.Clear();
                await Helper.ReadUntilAsync(connection.Stream, buffer, 0, upper.Cancel.Token).ConfigureAwait(false);
                remoteHost = Encoding.UTF8.GetString(buffer.Span);
            }

            // A new Tunnel keeps the local listener side and records the target that the client
            // asked for.
            tunnel = new Tunnel(tunnel.Host, tunnel.Port, remoteHost, remotePort);

            var channel = await DoTunnelForwardingAsync(ssh, connection, tunnel, upper).ConfigureAwait(false);

            // The first byte stays 0, as the SOCKS4 reply format requires. The port and address
            // bytes are left as zeros. Only the status byte is set, to 90 or 91.
            var reply = new byte[8];
            reply[1] = (byte)(channel == null ? SOCKS4_FAIL : SOCKS4_SUCCESS);
            await connection.Stream.WriteAsync(reply, upper.Cancel.Token).ConfigureAwait(false);

            return channel;
        }

        /// <summary>
        /// Performs the SOCKS5 exchange. It reads the offered authentication methods and accepts
        /// only no-authentication, then reads a CONNECT request with an IPv4, IPv6 or domain-name
        /// target. It opens the SSH forward channel and replies with a status, giving the target
        /// host as a domain name.
        /// </summary>
        static async Task<Ssh.ForwardChannel?> DoSocks5NegociationAsync(Ssh ssh, Connection connection, Tunnel tunnel, Upper upper)
        {
            var buffer = new WorkBuffer(100);

            var mem = buffer.AllocMemory(0, 1);
            await connection.Stream.ReadExactlyAsync(mem, upper.Cancel.Token).ConfigureAwait(false);

            int methodCount = buffer[0];

            mem = buffer.AllocMemory(0, methodCount);
            await connection.Stream.ReadExactlyAsync(mem, upper.Cancel.Token).ConfigureAwait(false);

            int selectedMethod = SOCKS5_METHOD_INVALID;

            // Every offered method is scanned. When no-authentication is not among them, the
            // selection stays 0xff and the client is told that no method is acceptable.
            for (int i = 0; i < methodCount; i++)
            {
                if (buffer[i] == SOCKS5_METHOD_NO_AUTHENTICATION)
                {
                    selectedMethod = SOCKS5_METHOD_NO_AUTHENTICATION;
                }
            }

            buffer.Clear();

            buffer.AppendByte(SOCKS5_VERSION);
            buffer.AppendByte((byte)selectedMethod);

            // This reply is sent even when no method is acceptable, so the client learns why the
            // connection ends, and only then does the handler throw.
            await connection.Stream.WriteAsync(buffer.Memory).ConfigureAwait(false);

            if (selectedMethod == SOCKS5_METHOD_INVALID)
            {
                upper.LogMessage($"No suitable SOCKS5 authentication method, ending dynamic negotiation on {tunnel.Host}:{tunnel.Port}");
                throw new FailException(CompletionCode.FAIL_PROTOCOL_ERROR);
            }

            buffer.Clear();

            mem = buffer.AllocMemory(0, 4);
            await connection.Stream.ReadExactlyAsync(mem, upper.Cancel.Token).ConfigureAwait(false);

            // The request header is version, command, a reserved byte that is ignored, and the
            // address type.
            int version = buffer[0];
            int type = buffer[1];
            int addressType = buffer[3];

            if (version != SOCKS5_VERSION)
            {
                upper.LogMessage($"Unexpected SOCKS version, ending dynamic negotiation on {tunnel.Host}:{tunnel.Port}");
                throw new FailException(CompletionCode.FAIL_PROTOCOL_ERROR);
            }

            if (type != SOCKS5_COMMAND_CONNECT_METHOD)
            {
                upper.LogMessage($"Only CONNECT supported, ending dynamic negotiation on {tunnel.Host}:{tunnel.Port}");
                throw new FailException(CompletionCode.FAIL_PROTOCOL_ERROR);
            }

            string remoteHost;

            switch (addressType)
            {
                case SOCKS5_ADDRESS_TYPE_IPV4:
                    buffer.Clear();
                    mem = buffer.AllocMemory(0, 4);
                    await connection.Stream.ReadExactlyAsync(mem, upper.Cancel.Token).ConfigureAwait(false);
                    remoteHost = $"{buffer[0]}.{buffer[1]}.{buffer[2]}.{buffer[3]}";
                    break;
                case SOCKS5_ADDRESS_TYPE_IPV6:
                    buffer.Clear();
                    mem = buffer.AllocMemory(0, 16);
                    await connection.Stream.ReadExactlyAsync(mem, upper.Cancel.Token).ConfigureAwait(false);
                    // The 16 raw bytes form an IPv6 address, and its text form is what goes into
                    // the channel open request.
                    var ip = new IPAddress(buffer.Span);
                    remoteHost = ip.ToString();
                    break;
                case SOCKS5_ADDRESS_TYPE_STRING:
                    buffer.Clear();
                    mem = buffer.AllocMemory(0, 1);
                    await connection.Stream.ReadExactlyAsync(mem, upper.Cancel.Token).ConfigureAwait(false);
                    // A domain name is sent with a one-byte length, so it is at most 255 bytes
                    // long.
                    int length = buffer[0];
                    mem = buffer.AllocMemory(0, length);
                    await connection.Stream.ReadExactlyAsync(mem, upper.Cancel.Token).ConfigureAwait(false);
                    remoteHost = Encoding.UTF8.GetString(mem.Span);
                    break;
                default:
                    upper.LogMessage($"Unsupported address type ({addressType}), ending dynamic negotiation on {tunnel.Host}:{tunnel.Port}");
                    throw new FailException(CompletionCode.FAIL_PROTOCOL_ERROR);
            }

            buffer.Clear();
            mem = buffer.AllocMemory(0, 2);
            await connection.Stream.ReadExactlyAsync(mem, upper.Cancel.Token).ConfigureAwait(false);

            // The port follows the address in network byte order: bytes 0x01 and 0xBB give 443.
            int remotePort = (buffer[0] << 8) + buffer[1];

            tunnel = new Tunnel(tunnel.Host, tunnel.Port, remoteHost, remotePort);
            var channel = await DoTunnelForwardingAsync(ssh, connection, tunnel, upper).ConfigureAwait(false);

            buffer.Clear();

            buffer.AppendByte(SOCKS5_VERSION);
            // SOCKS5_FAIL is the protocol's general-failure code. Either way the client gets a
            // complete reply before the caller closes the connection or starts relaying.
            buffer.AppendByte(channel == null ? SOCKS5_FAIL : SOCKS5_SUCCESS);
            buffer.AppendByte(0);
            buffer.AppendByte(SOCKS5_ADDRESS_TYPE_STRING);
            // The length byte counts UTF-8 bytes, not characters, so it matches what AppendUtf8
            // writes.
            buffer.AppendByte((byte)Encoding.UTF8.GetByteCount(tunnel.RemoteHost));
            buffer.AppendUtf8(tunnel.RemoteHost);
            buffer.AppendByte((byte)(remotePort >> 8));
            // The mask keeps the low byte of the port. For 443 the bytes written are 0x01 and
            // 0xBB.
            buffer.AppendByte((byte)(remotePort & SOCKS5_METHOD_INVALID));

            await connection.Stream.WriteAsync(buffer.Memory).ConfigureAwait(false);

            return channel;
        }

        /// <summary>
        /// Relays data both ways between a local connection and a forward channel until both
        /// directions end. Errors are logged per direction. The local connection is closed after
        /// both loops have finished, however they ended.
        /// </summary>
        static async Task DoTunnelAsync(Tunnel tunnel, Connection connection, Ssh.ForwardChannel channel, Upper upper)
        {
            var socket = connection.GetSocket();
            if (socket != null)
            {
                // Speed up connection when data is sent little by little
                if (socket.ProtocolType == System.Net.Sockets.ProtocolType.Tcp)
                {
                    // Nagle batching is turned off so that small interactive writes, such as
                    // keystrokes through a tunnel, go out at once.
                    socket.NoDelay = true;
                }
            }

            Task inTask = DoTunnelInLoopAsync(connection, channel, upper);
            Task outTask = DoTunnelOutLoopAsync(connection, channel, upper);

            try
            {
                // WhenAll waits for both loops even if one fails, so the fault checks below see
                // the final state of each task.
                await Task.WhenAll(inTask, outTask).ConfigureAwait(false);
            }
            catch
            {
                if (inTask.IsFaulted)
                {
                    upper.LogMessage("Error tunnelling data from server to local: " + inTask.Exception!.Message);
                }

                if (outTask.IsFaulted)
                {
                    upper.LogMessage("Error tunnelling data from local to server: " + outTask.Exception!.Message);
                }
            }

            upper.LogMessage($"Closed tunnel: {tunnel.Host}:{tunnel.Port}|{tunnel.RemoteHost}:{tunnel.RemotePort}");
            connection.Close();
        }

        /// <summary>
        /// Opens a direct forwarding channel to the tunnel's RemoteHost and RemotePort, naming the
        /// local Host and Port as the originator. It returns null when the server answers with a
        /// zero result, and the channel otherwise.
        /// </summary>
        static async Task<Ssh.ForwardChannel?> DoTunnelForwardingAsync(Ssh ssh, Connection connection, Tunnel tunnel, Upper upper)
        {
            var channel = ssh.NewForwardChannel();
            await channel.RequestOpenAsync(tunnel.RemoteHost, tunnel.RemotePort, tunnel.Host, tunnel.Port).ConfigureAwait(false);

            if (await channel.GetResult(upper.Cancel.Token).ConfigureAwait(false) == 0)
            {
                upper.LogMessage($"Unable to create tunnel {tunnel.Host}:{tunnel.Port}|{tunnel.RemoteHost}:{tunnel.RemotePort}");
                return null;
            }

            upper.LogMessage($"Successfully established connection {tunnel.Host}:{tunnel.Port} -> {tunnel.RemoteHost}:{tunnel.RemotePort}");

            return channel;
        }

        /// <summary>
        /// Copies server data to the local connection with two alternating buffers. The next
        /// channel read fills one buffer while the socket write of the other is still pending. At
        /// end of stream the loop waits for the last write and then sends EOF to the local side.
        /// </summary>
        static async Task DoTunnelInLoopAsync(Connection connection, Ssh.Channel channel, Upper upper)
        {
            Task writeTask = Task.CompletedTask;
            WorkBuffer[] buffers = { new WorkBuffer(4000), new WorkBuffer(4000) };
            int index = 0;

            while (true)
            {
                // Clearing this buffer is allowed only because the write that last used it was
                // awaited in the previous pass.
                buffers[index].Clear();
                Memory<byte> mem = buffers[index].AvailableMemory();

                int n = await channel.ReadAsync(mem, upper.Cancel.Token).ConfigureAwait(false);

                if (n == 0)
                {
                    await writeTask;
                    await connection.SendEofAsync(upper.Cancel.Token).ConfigureAwait(false);
                    break;
                }

                buffers[index].AvailableCommit(n);
                // At most one write is pending at a time. For example, the data read into buffer 0
                // is written while buffer 1 is being filled, and that write is awaited before
                // buffer 1's data is written.
                await writeTask;
                index ^= 1;
                // After the flip, 1 - index is the buffer that was just filled.
                writeTask = connection.Stream.WriteAsync(buffers[1 - index].Memory, upper.Cancel.Token).AsTask();
            }
        }

        /// <summary>
        /// Listens on one local endpoint. For each accepted connection it sets up a plain forward,
        /// or a SOCKS negotiation when RemoteHost is null. Cancellation of upper.Combined ends the
        /// loop quietly, and other errors are logged only above verbose level 1. The finally block
        /// reports Stopped when the listener was connected and Failed otherwise, then closes the
        /// listener.
        /// </summary>
        static async Task DoTunnelListenLoopAsync(Ssh ssh, IPEndPoint endpoint, Tunnel tunnel, Upper upper)
        {
            TcpListener listener = null;
            string ipText = endpoint.Address.ToString();
            // The resolved IP is added to the log name only when it differs from the configured
            // host text, as with a host name resolved to 127.0.0.1.
            string listenName = (ipText != tunnel.Host) ? $"{tunnel.Host}:{tunnel.Port} ({ipText})" : $"{tunnel.Host}:{tunnel.Port}";

            try
            {
                listener = new TcpListener();
                listener.Listen(endpoint);

                // A trailing " D" in the log marks a dynamic SOCKS listener.
                upper.LogMessage("Listening on: " + listenName + ((tunnel.RemoteHost == null) ? " D" : string.Empty));

                while (!upper.Combined.IsCancellationRequested)
                {
                    var connection = await listener.AcceptAsync(upper.Combined.Token).ConfigureAwait(false);
                    upper.LogMessage($"New connection on: {tunnel.Host}:{tunnel.Port}");

                    // SOCKS4/5 that Windows putty supports is blocking
                    _ = Task.Run(async () =>
                    {
                        try
                        {
                            var forwardChannel = (tunnel.RemoteHost == null) ? await DoSocksNegociationAsync(ssh, connection, tunnel, upper).ConfigureAwait(false) : await DoTunnelForwardingAsync(ssh, connection, tunnel, upper).ConfigureAwait(false);
                            if (forwardChannel != null)
                            {
                                // Once the channel is open, relaying is handed to DoTunnelAsync,
                                // which closes the connection when it is done.
                                _ = DoTunnelAsync(tunnel, connection, forwardChannel, upper);
                            }
                            else
                            {
                                // After the SOCKS failure reply, if any
                                connection.Close();
                            }
                        }
                        catch (Exception e)
                        {
                            upper.LogMessage("Failed creating tunnel: " + e.Message);
                            connection.Close();
                        }
                    }).ConfigureAwait(false);
                }
            }
            catch (OperationCanceledException)
            {
                // Normal when connection is cancelled, expected
            }
            catch (Exception e)
            {
                if (upper.VerboseLevel > 1)
                {
                    upper.LogMessage("Listen error on: " + listenName + "\r\n    " + e.Message);
                }
            }
            finally
            {
                if (listener != null && listener.Connected)
                {
                    upper.LogMessage("Stopped listening on: " + listenName);
                }
                else
                {
                    upper.LogMessage("Failed listening on: " + listenName);
                }

                listener?.Close();
            }
        }

        /// <summary>
        /// Mirrors DoTunnelInLoopAsync in the other direction. It moves local socket data into the
        /// channel with the same two-buffer overlap, and when the local side ends it waits for the
        /// last write and requests the channel close.
        /// </summary>
        static async Task DoTunnelOutLoopAsync(Connection connection, Ssh.Channel channel, Upper upper)
        {
            Task writeTask = Task.CompletedTask;
            WorkBuffer[] buffers = { new WorkBuffer(4000), new WorkBuffer(4000) };
            int index = 0;

            while (true)
            {
                buffers[index].Clear();
                Memory<byte> mem = buffers[index].AvailableMemory();
                int n = await connection.Stream.ReadAsync(mem, upper.Cancel.Token).ConfigureAwait(false);

                if (n == 0)
                {
                    await writeTask;
                    await channel.RequestCloseAsync().ConfigureAwait(false);
                    break;
                }

                buffers[index].AvailableCommit(n);
                await writeTask;
                index ^= 1;
                writeTask = channel.WriteAsync(buffers[1 - index].Memory, upper.Cancel.Token).AsTask();
            }
        }

        /// <summary>
        /// Checks the X11 connection setup message that arrives on the channel and forwards it to
        /// the local X server. Only MIT-MAGIC-COOKIE-1 is accepted, and the cookie must equal the
        /// pseudo cookie given to the server. The real cookie is copied over it in place and the
        /// whole setup message is written to the local connection. The rest of the stream is
        /// relayed later by DoTunnelAsync.
        /// </summary>
        async Task<CompletionCode> DoX11CookieSwap(Ssh.ForwardChannel channel, Connection connection, Upper upper)
        {
            var buffer = new WorkBuffer(100);
            var mem = buffer.AllocMemory(0, 12);
            await channel.ReadExactlyAsync(mem, upper.Cancel.Token).ConfigureAwait(false);

            // The first byte gives the byte order, and ReadUInt16 reads the name length at offset
            // 6 and the cookie length at offset 8 in that order.
            byte endian = mem.Span[0];
            int protocolSize = ReadUInt16(mem.Span[6..], endian);
            int cookieSize = ReadUInt16(mem.Span[8..], endian);

            // Both fields are padded to a multiple of 4. For an 18-byte protocol name, (18 + 3) &
            // ~3 = 20, and a 16-byte cookie stays 16.
            int protocolSizePad = (protocolSize + 3) & ~3;
            int cookieSizePad = (cookieSize + 3) & ~3;
            // This reads the padded name and cookie after the 12-byte header. In the example, size
            // is 36 and the buffer then holds bytes 0..47.
            int size = 12 + protocolSizePad + cookieSizePad - 12;
            mem = buffer.AllocMemory(12, size);
            await channel.ReadExactlyAsync(mem, upper.Cancel.Token).ConfigureAwait(false);

            string protocol = Encoding.UTF8.GetString(buffer.AsSpan(12, protocolSize));
            if (protocol != "MIT-MAGIC-COOKIE-1")
            {
                upper.LogMessage("Unsupported X authorization protocol: " + protocol + ", aborting connection");
                return CompletionCode.FAIL_NOT_IMPLEMENTED;
            }

            // A cookie of a different length never matches, so the lengths of the pseudo and real
            // cookies always agree at the copy below.
            if (!x11PseudoCookie.AsSpan().SequenceEqual(buffer.AsSpan(12 + protocolSizePad, cookieSize)))
            {
                upper.LogMessage("Received an unknown MIT magic cookie, aborting connection");
                return CompletionCode.FAIL_PERMISSION_DENIED;
            }

            if (upper.VerboseLevel > 1)
            {
                upper.LogVerbose("Received a matching MIT magic cookie");
            }

            // The copy has the same length and offset as the pseudo cookie, so the layout and
            // padding of the message are unchanged.
            x11RealCookie.AsSpan().CopyTo(buffer.AsSpan(12 + protocolSizePad, cookieSize));
            await connection.Stream.WriteAsync(buffer.Memory).ConfigureAwait(false);

            return CompletionCode.SUCCESS;
        }

        /// <summary>
        /// Accepts X11 channels that the server opens and connects each one to the local X server.
        /// That is a Unix domain socket when the display name is a path, and TCP port 6000 plus the
        /// display number otherwise. The loop confirms the channel, performs the cookie swap when a
        /// real cookie is known, and then relays through DoTunnelAsync. Each failure sends an
        /// open-failure reply and moves on to the next channel.
        /// </summary>
        async Task DoX11TunnelListenLoopAsync(Ssh ssh, Upper upper)
        {
            while (!upper.Cancel.Token.IsCancellationRequested)
            {
                Ssh.ForwardChannel channel = await ssh.NewX11Tunnel.DequeueAsync(upper.Cancel.Token).ConfigureAwait(false);

                if (!isX11Forwarding)
                {
                    this.upper.LogMessage("No X11 forwarding requested, refusing new X11 channel");
                    await ssh.RespondOpenFailureAsync(channel.remoteId, Ssh.SSH_OPEN_ADMINISTRATIVELY_PROHIBITED).ConfigureAwait(false);
                    continue;
                }

                var connection = new TcpConnection();

                try
                {
                    var displayName = x11DisplayName ?? string.Empty;

                    if (OperatingSystem.IsLinux())
                    {
                        // On Linux, a local display such as ":0" or "unix:0" maps to the standard
                        // socket path: display 0 gives /tmp/.X11-unix/X0.
                        if (displayName.StartsWith(':') || displayName.StartsWith("unix:"))
                        {
                            displayName = @"/tmp/.X11-unix/X" + x11DisplayNumber;
                        }
                    }
                    else if (displayName.StartsWith("unix:"))
                    {
                        upper.LogMessage("X display name format supported only on Linux: " + displayName);
                        await ssh.RespondOpenFailureAsync(channel.remoteId, Ssh.SSH_OPEN_CONNECT_FAILED).ConfigureAwait(false);
                        continue;
                    }

                    // Any name starting with '/' is used as a socket path as it stands, which
                    // includes a ":n" suffix if there is one.
                    if (displayName.StartsWith('/'))
                    {
                        if (OperatingSystem.IsWindows())
                        {
                            upper.LogMessage("X display name format not supported on Windows: " + displayName);
                            await ssh.RespondOpenFailureAsync(channel.remoteId, Ssh.SSH_OPEN_CONNECT_FAILED).ConfigureAwait(false);
                            continue;
                        }

                        if (upper.VerboseLevel > 1)
                        {
                            upper.LogVerbose("Connecting to X server: " + displayName);
                        }
                        var endpoint = new System.Net.Sockets.UnixDomainSocketEndPoint(displayName);
                        await connection.ConnectAsync(endpoint, upper.Cancel.Token).ConfigureAwait(false);
                    }
                    else
                    {
                        int port = 6000 + x11DisplayNumber;

                        if (upper.VerboseLevel > 1)
                        {
                            upper.LogVerbose($"Connecting to X server: {x11Host}:{port}");
                        }
                        // When x11Host is null, the connection goes to 127.0.0.1.
                        await connection.ConnectAsync(x11Host ?? "127.0.0.1", port, NetworkFamilyHint.PREFER_IPV4, upper.Cancel.Token).ConfigureAwait(false);
                    }

                    // The channel is confirmed only after the local X server has accepted the
                    // connection, so an unreachable server is reported as SSH_OPEN_CONNECT_FAILED.
                    await ssh.RespondOpenConfirmationAsync(channel).ConfigureAwait(false);

                    // Without a real cookie the setup message passes through unchanged, carrying
                    // the random pseudo cookie.
                    if (x11RealCookie != null)
                    {
                        var r = await DoX11CookieSwap(channel, connection, upper).ConfigureAwait(false);
                        if (r == CompletionCode.FAIL_PERMISSION_DENIED)
                        {
                            await ssh.RespondOpenFailureAsync(channel.remoteId, Ssh.SSH_OPEN_ADMINISTRATIVELY_PROHIBITED).ConfigureAwait(false);
                            continue;
                        }
                        if (r != CompletionCode.SUCCESS)
                        {
                            await ssh.RespondOpenFailureAsync(channel.remoteId, Ssh.SSH_OPEN_CONNECT_FAILED).ConfigureAwait(false);
                            continue;
                        }
                    }
                }
                catch (Exception e)
                {
                    upper.LogMessage("Failed local connection to X server (" + e.Message + ")");
                    await ssh.RespondOpenFailureAsync(channel.remoteId, Ssh.SSH_OPEN_CONNECT_FAILED).ConfigureAwait(false);
                    continue;
                }

                upper.LogVerbose("Successfully established connection to X server");
                // Host is the label "X server" and Port is the display number. These are used only
                // in DoTunnelAsync's log lines.
                var tunnel = new Tunnel("X server", x11DisplayNumber, channel.originatorAddress ?? string.Empty, channel.originatorPort);
                _ = DoTunnelAsync(tunnel, connection, channel, upper);
            }
        }

        /// <summary>
        /// Runs one extra command over the existing session through SshExecute and returns its
        /// output decoded as UTF-8. Before DoSessionAsync has created the ssh object it returns an
        /// empty string.
        /// </summary>
        public async Task<string> ExecuteAsync(string command, string? input, bool isSensitive)
        {
            if (ssh == null)
            {
                return string.Empty;
            }

            var cmd = new TransferCommand(command, input, isSensitive);
            var processing = new SshExecute(ssh, upper);

            ReadOnlyMemory<byte> output = await processing.ExecuteCommandAsync(cmd.command, cmd.input);
            return Encoding.UTF8.GetString(output.Span);
        }

        /// <summary>
        /// Splits on the last colon, so an IPv6 host keeps its inner colons: "::1:8080" gives
        /// ("::1", 8080). Text with no colon makes the range 0..-1 throw, and a non-numeric port
        /// makes int.Parse throw.
        /// </summary>
        static (string, int) GetHostAndPort(string text)
        {
            int separator = text.LastIndexOf(':');
            string host = text[0..separator];
            int port = int.Parse(text[(separator + 1)..]);
            return (host, port);
        }

        /// <summary>
        /// The X authority file path is taken from upper value 35, or else from the XAUTHORITY
        /// variable. If a file is found, its cookie is parsed. If there is none, only a random
        /// 16-byte pseudo cookie is made, and the real cookie stays null. A read or parse error
        /// propagates to RequestX11Async.
        /// </summary>
        void GetXauth() // see /usr/include/X11/Xauth.h
        {
            string filename = upper.String(35);
            if (string.IsNullOrEmpty(filename))
            {
                filename = Environment.GetEnvironmentVariable("XAUTHORITY");
            }

            if (!string.IsNullOrEmpty(filename))
            {
                if (upper.VerboseLevel > 1)
                {
                    upper.LogVerbose("Using X authority file: " + filename);
                }

                byte[] data = File.ReadAllBytes(filename);
                ParseXauth(data);
                return;
            }

            // The current thing, XAUTHORITY, is not specified
            x11PseudoCookie = new byte[16];
            RandomNumberGenerator.Fill(x11PseudoCookie);
        }

        /// <summary>
        /// Sends LANG to the server. A configured value keeps its part before the first dot, with
        /// hyphens turned into underscores, and gets ".UTF-8" added. For example "fr-FR.ISO-8859-1"
        /// becomes "fr_FR.UTF-8". If nothing is configured, "en_us.UTF-8" is used. A refusal from
        /// the server is only logged.
        /// </summary>
        async Task LangSetupAsync(Ssh ssh, Ssh.SessionChannel channel)
        {
            string? lang = upper.String(67);
            
            if (lang == null)
            {
                if (upper.VerboseLevel > 1)
                {
                    upper.LogVerbose("System language not found, using default");
                }
                lang = "en_us.UTF-8";
            }
            else
            {
                lang = lang.Split('.')[0].Replace('-','_') + ".UTF-8";
            }

            await channel.RequestEnvAsync("LANG", lang).ConfigureAwait(false);

            if (await channel.GetResult(upper.Cancel.Token).ConfigureAwait(false) == 0)
            {
                upper.LogVerbose("The server did not accept the environment variable");
            }
        }

        /// <summary>
        /// Sets up everything after authentication. It parses the tunnel list and starts local and
        /// SOCKS listeners, requests remote forwardings, and opens the session channel (agent, pty,
        /// language, environment, X11, then shell or command). It then hooks the channel to the
        /// terminal and starts the ping loop, and last of all opens monitoring. Failing to open the
        /// session channel, its pty or its shell or command throws FailException to DoSessionAsync.
        /// </summary>
        async Task OpenChannelsAsync(Ssh ssh)
        {
            string tunnelString = upper.String(25);
            if (tunnelString != null)
            {
                var reverseTunnels = new System.Collections.Generic.List<Tunnel>();

                // Each line is one tunnel: a type letter F, D or R followed by tab-separated
                // host:port fields. Both fields are parsed before the switch, so a 'D' line must
                // carry a second field too.
                string[] tunnels = tunnelString.Split('\n', StringSplitOptions.RemoveEmptyEntries);

                foreach (string tunnelStr in tunnels)
                {
                    char tunnelType = tunnelStr[0];
                    var parameters = tunnelStr[1..].Split('\t', StringSplitOptions.RemoveEmptyEntries);

                    var (host, port) = GetHostAndPort(parameters[0]);
                    var (remoteHost, remotePort) = GetHostAndPort(parameters[1]);

                    switch (tunnelType)
                    {
                        case 'F':
                            {
                                var (ipV4, ipV6) = await StringExtensions.GetIPAddressPairAsync(host).ConfigureAwait(false);
                                if (ipV4 == null && ipV6 == null)
                                {
                                    upper.LogMessage($"Unable to resolve address for tunnel: {host}:{port}|{remoteHost}:{remotePort}");
                                    break;
                                }

                                if (ipV4 != null)
                                {
                                    var endpoint = new IPEndPoint(ipV4, port);
                                    var t = new Tunnel(host, port, remoteHost, remotePort);
                                    _ = DoTunnelListenLoopAsync(ssh, endpoint, t, upper);
                                }

                                if (ipV6 != null)
                                {
                                    var endpoint = new IPEndPoint(ipV6, port);
                                    var t = new Tunnel(host, port, remoteHost, remotePort);
                                    _ = DoTunnelListenLoopAsync(ssh, endpoint, t, upper);
                                }
                                break;
                            }
                        case 'D':
                            {
                                var (ipV4, ipV6) = await StringExtensions.GetIPAddressPairAsync(host).ConfigureAwait(false);
                                if (ipV4 == null && ipV6 == null)
                                {
                                    upper.LogMessage($"Unable to resolve address for tunnel: {host}:{port}D");
                                    break;
                                }

                                if (ipV4 != null)
                                {
                                    var endpoint = new IPEndPoint(ipV4, port);
                                    var t = new Tunnel(host, port);
                                    _ = DoTunnelListenLoopAsync(ssh, endpoint, t, upper);
                                }

                                if (ipV6 != null)
                                {
                                    var endpoint = new IPEndPoint(ipV6, port);
                                    var t = new Tunnel(host, port);
                                    _ = DoTunnelListenLoopAsync(ssh, endpoint, t, upper);
                                }
                                break;
                            }
                        case 'R':
                            reverseTunnels.Add(new Tunnel(host, port, remoteHost, remotePort));
                            break;
                        default:
                            // An unknown type letter aborts the whole setup, including tunnels
                            // already started on earlier lines.
                            throw new FailException(CompletionCode.FAIL, "bad tunnel string");
                    }
                }

                if (reverseTunnels.Count > 0)
                {
                    // The tunnel remote requests are done sequentially, no parallelism here
                    var listening = new System.Collections.Generic.List<Tunnel>();
                    // Replies to global requests come back in order through one queue, so each
                    // request is awaited before the next one is sent.
                    foreach (var tunnel in reverseTunnels)
                    {
                        await ssh.RequestRemoteForwardingAsync(false, tunnel.RemoteHost, tunnel.RemotePort).ConfigureAwait(false);
                        if (await ssh.globalRequestSuccess.DequeueAsync(upper.Cancel.Token).ConfigureAwait(false) == 0)
                        {
                            upper.LogMessage($"Unable to listen remotely on: {tunnel.RemoteHost}:{tunnel.RemotePort}");
                            continue;
                        }
                        upper.LogMessage($"Listening remotely on: {tunnel.RemoteHost}:{tunnel.RemotePort}");
                        listening.Add(tunnel);
                    }

                    remoteTunnels = listening.ToArray();

                    // The listen loop gets every 'R' tunnel, including those the server refused,
                    // while remoteTunnels keeps only the accepted ones for cancellation at
                    // disconnect.
                    _ = DoRemoteTunnelListenAsync(ssh, reverseTunnels.ToArray(), upper);
                }
            }

            bool openMonitoring = false, openSession = false, openX11Forwarding = false, doLangSetup = false;

            if (upper.Value(58) != 0)
            {
                openMonitoring = true;
            }

            // A session channel is opened when upper value 20 is 0. X11 and language setup apply
            // only to that channel.
            if (upper.Value(20) == 0)
            {
                openSession = true;
            }

            if (openSession && isX11Forwarding)
            {
                openX11Forwarding = true;
            }

            if (openSession && upper.Value(49) == 0)
            {
                doLangSetup = true;
            }

            string env = upper.String(CommonProperty.ENVIRONMENT);
            if (env != null)
            {
                // A LANG entry in the user's environment list takes precedence over the automatic
                // language setup.
                if (env.Contains("LANG\t"))
                {
                    doLangSetup = false;
                }
            }

            if (openSession)
            {
                var channel = ssh.NewSessionChannel();
                await channel.RequestOpenAsync().ConfigureAwait(false);

                if (await channel.GetResult(upper.Cancel.Token).ConfigureAwait(false) == 0)
                {
                    throw new FailException(CompletionCode.FAIL, "Error opening channel");
                }

                if (isAgentForwarding)
                {
                    // Agent forwarding is requested before the pty. Its listen loop starts right
                    // away, ready for channels the server may open later.
                    await channel.RequestAgentForwardingAsync().ConfigureAwait(false);
                    _ = DoAgentTunnelListenLoopAsync(ssh, upper);
                }

                string terminalType = upper.String(39) ?? "xterm";
                var size = terminal.InitialSize;

                // A pty request is sent even when a command is run instead of a shell. When upper
                // value 39 is unset, the terminal type is "xterm".
                await channel.RequestTerminalAsync(terminalType, size.W, size.H, Ssh.ttyModes).ConfigureAwait(false);

                if (await channel.GetResult(upper.Cancel.Token).ConfigureAwait(false) == 0)
                {
                    throw new FailException(CompletionCode.FAIL, "Error opening channel");
                }

                if (doLangSetup)
                {
                    await LangSetupAsync(ssh, channel).ConfigureAwait(false);
                }

                if (env != null)
                {
                    await SendEnvAsync(env, ssh, channel).ConfigureAwait(false);
                }

                if (openX11Forwarding)
                {
                    // The X11 request must precede the shell or command request, and the listen
                    // loop must be running before the remote side tries to open X11 channels.
                    await RequestX11Async(channel).ConfigureAwait(false);
                    _ = DoX11TunnelListenLoopAsync(ssh, upper);
                }

                string command = upper.String(CommonProperty.SERVER_COMMAND);
                if (string.IsNullOrEmpty(command))
                {
                    await channel.RequestShellAsync().ConfigureAwait(false);
                    // tunnelString is reused here to hold the error message that is logged if the
                    // request below is refused.
                    tunnelString = "Shell request failed";
                }
                else
                {
                    await channel.RequestCommandAsync(command).ConfigureAwait(false);
                    tunnelString = "Command execution request failed";
                }

                if (await channel.GetResult(upper.Cancel.Token).ConfigureAwait(false) == 0)
                {
                    upper.LogMessage(tunnelString);
                    throw new FailException(CompletionCode.FAIL);
                }

                sessionChannel = channel;
                var resizeQueue = new AsyncFifo<(int, int)>();
                // The terminal's resize callback only enqueues sizes. DoResizeLoopAsync sends
                // them, so a resize never waits on the network.
                terminal.SetServer(channel, (w, h) => resizeQueue.Enqueue((w, h)));
                ssh.StartPingLoop(channel);

                // A parser terminal needs a read loop, which becomes terminalTask. For other
                // terminals, terminalTask stays null and DoSessionAsync waits on cancellation
                // instead.
                if (terminal.IsParser)
                {
                    _ = DoResizeLoopAsync(resizeQueue, channel, upper);
                    terminalTask = DoShellLoopAsync(channel, upper);
                }
            }
            else
            {
                // Without a session channel, the ping loop is still started, with no channel to
                // use.
                ssh.StartPingLoop(null);
            }

            // Should be at the very end, after shell
            if (openMonitoring)
            {
                await OpenMonitoringAsync(ssh).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Opens a second session channel that runs a shell loop printing CPU and memory figures
        /// from /proc every few seconds, each batch followed by a marker line. The output is parsed
        /// by DoMonitoringLoopAsync. Failing to open the channel or run the command only logs a
        /// message and leaves monitoringTask null.
        /// </summary>
        async Task OpenMonitoringAsync(Ssh ssh)
        {
            if (upper.VerboseLevel > 1)
            {
                upper.LogVerbose("Opening monitoring channel");
            }

            var monitoringChannel = ssh.NewSessionChannel();
            await monitoringChannel.RequestOpenAsync().ConfigureAwait(false);

            if (await monitoringChannel.GetResult(upper.Cancel.Token).ConfigureAwait(false) == 0)
            {
                upper.LogMessage("Unable to open channel for monitoring");
                return;
            }

            int delayInSeconds = (int)upper.Value(59);
            // The interval comes from upper value 59 and is at least 1 second, so a value of 0 or
            // less cannot make the remote loop spin.
            if (delayInSeconds < 1)
            {
                delayInSeconds = 1;
            }

            string command = $"while true; do sleep {delayInSeconds}; cat /proc/stat | grep 'cpu '; cat /proc/meminfo | egrep 'MemTotal|MemFree|SwapTotal|SwapFree'; echo RdmMonResponse; done";

            await monitoringChannel.RequestCommandAsync(command).ConfigureAwait(false);

            if (await monitoringChannel.GetResult(upper.Cancel.Token).ConfigureAwait(false) == 0)
            {
                upper.LogMessage("Unable to execute command, closing channel");
                return;
            }

            monitoringTask = DoMonitoringLoopAsync(monitoringChannel, upper);
        }

        /// <summary>
        /// Walks the X authority file's entries, each made of a 2-byte family and four fields
        /// (address, display number, auth name, data), every field prefixed by a 2-byte big-endian
        /// length. It stops at the first entry whose display number matches and whose auth name is
        /// MIT-MAGIC-COOKIE-1. That entry's data becomes the real cookie, and a random pseudo
        /// cookie of the same length is made. If no entry matches, both cookies keep their earlier
        /// values.
        /// </summary>
        void ParseXauth(byte[] data)
        {
            int i = 0;

            int readShort()
            {
                if (data.Length - i < 2) throw new FailException(CompletionCode.FAIL_FILE_CORRUPTED);
                // C# evaluates the two operands left to right, so the first byte is the high one:
                // 0x00 followed by 0x12 gives 18.
                return (data[i++] << 8) + data[i++];
            }

            Span<byte> next()
            {
                int length = readShort();
                int start = i;
                // A field that would run past the end of the file throws FAIL_FILE_CORRUPTED
                // rather than reading out of range.
                if (i + length > data.Length) throw new FailException(CompletionCode.FAIL_FILE_CORRUPTED);
                i += length;
                return new Span<byte>(data, start, length);
            }

            while (i < data.Length)
            {
                // family
                readShort();

                // hostName
                string hostName = Encoding.UTF8.GetString(next());

                // number
                var numberBytes = next();

                // name
                string name = Encoding.UTF8.GetString(next());

                // data
                var cookieBytes = next();

                // The display number is stored as text in the file and converted here. Every entry
                // is converted, even one whose auth name would not match.
                int val = (int)numberBytes.GetNumeric(); // let it crash if invalid

                if (x11DisplayNumber == val && name == "MIT-MAGIC-COOKIE-1")
                {
                    if (upper.VerboseLevel > 1)
                    {
                        upper.LogVerbose($"Using local MIT magic cookie for display: {hostName}:{val}");
                    }
                    x11RealCookie = cookieBytes.ToArray();
                    x11PseudoCookie = new byte[cookieBytes.Length];
                    RandomNumberGenerator.Fill(x11PseudoCookie);
                    break;
                }
            }
        }

        /// <summary>
        /// Picks the X display name from upper value 36, then the DISPLAY variable, then ":0", and
        /// parses it into host, display number and screen number. It loads authorization data and
        /// sends the X11 request with the pseudo cookie in hex. On a bad display name or missing
        /// authorization data it returns without sending the request, and the listen loop started
        /// afterwards in OpenChannelsAsync only gets channels if the server opens some.
        /// </summary>
        async Task RequestX11Async(Ssh.SessionChannel channel)
        {
            x11DisplayName = upper.String(36) ?? string.Empty; // possibly local forwarding DISPLAY=localhost:10.1 (TCP) or /tmp/123/org.macosforge.xquartz:0 (Unix domain socket)
            if (string.IsNullOrEmpty(x11DisplayName))
            {
                string envDisplay = Environment.GetEnvironmentVariable("DISPLAY");
                if (!string.IsNullOrEmpty(envDisplay))
                {
                    if (upper.VerboseLevel > 1)
                    {
                        upper.LogVerbose("Using X display name from DISPLAY variable");
                    }
                    x11DisplayName = envDisplay;
                }
                else
                {
                    if (upper.VerboseLevel > 1)
                    {
                        upper.LogVerbose("Using default X display name");
                    }
                    x11DisplayName = @":0";
                }
            }

            if (string.IsNullOrEmpty(x11DisplayName))
            {
                upper.LogMessage("Empty X display name, cancelling X forwarding");
                return;
            }

            // [hostname]:display#[.screen#]
            // X11 stuff man page
            // a display name followed by a period and a screen number

            var matchResult = Regex.Match(x11DisplayName, @"^(:?(?<hostname>[^:]+))?(:(?<displaynumber>\d+))(\.(?<screennumber>\d+))?$");
            // Examples: "localhost:10.1" gives host localhost, display 10 and screen 1. ":0" gives
            // an empty host, display 0 and no screen. Text without a ":number" part fails the
            // match.
            if (!matchResult.Success)
            {
                upper.LogMessage("Malformed X display name: " + x11DisplayName + ", cancelling X forwarding");
                return;
            }

            string hostName = matchResult.Groups["hostname"].Value;
            string displayNumber = matchResult.Groups["displaynumber"].Value;
            string screenNumber = matchResult.Groups["screennumber"].Value;

            // An empty host group becomes "localhost", which the TCP branch of the listen loop
            // then connects to.
            x11Host = string.IsNullOrEmpty(hostName) ? "localhost" : hostName; // This is the X server host, different from the SSH host (would be the local string if null)
            x11DisplayNumber = string.IsNullOrEmpty(displayNumber) ? 0 : int.Parse(displayNumber);
            x11ScreenNumber = string.IsNullOrEmpty(screenNumber) ? 0 : int.Parse(screenNumber);

            try
            {
                GetXauth();
            }
            catch (Exception e)
            {
                upper.LogMessage("Unable to get X authorization data, cancelling X forwarding (" + e.Message + ")");
                x11PseudoCookie = null;
            }

            // The pseudo cookie is null when the authorization read failed, or when the file had
            // no matching entry and nothing had set one before.
            if (x11PseudoCookie == null)
            {
                return;
            }

            // The pseudo cookie travels as uppercase hex, so 16 bytes become 32 characters.
            string cookie = Convert.ToHexString(x11PseudoCookie);
            await channel.RequestX11Async("MIT-MAGIC-COOKIE-1", cookie, x11ScreenNumber).ConfigureAwait(false);

            if (await channel.GetResult(upper.Cancel.Token).ConfigureAwait(false) == 0)
            {
                upper.LogMessage("X11 forwarding request failed");
            }
        }

        /// <summary>
        /// Sends each NAME&lt;tab&gt;VALUE line as an environment request. A value of "\r" means
        /// the value is copied from this machine's environment, and the variable is skipped if it
        /// is not set here. Lines with fewer than two fields are skipped, and a refusal from the
        /// server is only logged.
        /// </summary>
        async Task SendEnvAsync(string env, Ssh ssh, Ssh.SessionChannel channel)
        {
            string[] envs = env.Split('\n', StringSplitOptions.RemoveEmptyEntries);

            foreach(string envStr in envs)
            {
                var parameters = envStr.Split('\t', StringSplitOptions.None);

                if (parameters.Length < 2 || parameters[0] == null)
                {
                    continue;
                }

                if (parameters[1] == "\r")
                {
                    string envValue = Environment.GetEnvironmentVariable(parameters[0]);
                    if (envValue == null)
                    {
                        if (upper.VerboseLevel > 1)
                        {
                            upper.LogVerbose("Environment variable not sent because not present on this system: " + parameters[0]);
                        }
                        continue;
                    }
                    parameters[1] = envValue;
                }

                await channel.RequestEnvAsync(parameters[0], parameters[1]).ConfigureAwait(false);

                if (await channel.GetResult(upper.Cancel.Token).ConfigureAwait(false) == 0)
                {
                    upper.LogVerbose("The server did not accept the environment variable");
                }
            }
        }

        static void SendSocks4Reply(Connection connection, byte resultCode)
        {
            byte[] message = new byte[8];
            message[0] = 4;
            message[1] = SOCKS4_SUCCESS; // hard coded
            
            _ = connection.Stream.WriteAsync(message);
        }

        /// <summary>
        /// Has the same effect as Disconnect: a graceful cancel now and a hard cancel 500 ms later.
        /// </summary>
        public void Abort()
        {
            upper.Graceful.Cancel();
            upper.Cancel.CancelAfter(500);
        }

        /// <summary>
        /// Returns at once. Success and failure are reported through upper.Connected, Disconnected
        /// and SendResult from DoSessionAsync.
        /// </summary>
        public void Connect(SftpLink sftpLink)
        {
            // The return value of *not awaited async* methods is not relevant, everything we return is through the Upper callback mechanism
            // In this case DoSessionAsync calls connected/disconnected, inside try/catch block calling SendResult
            _ = Task.Run(() => DoSessionAsync(sftpLink));
        }

        /// <summary>
        /// Starts the shutdown sequence. DoSessionAsync's wait ends, DisconnectAsync runs, and
        /// upper.Cancel fires 500 ms later to stop whatever is still running.
        /// </summary>
        public void Disconnect()
        {
            upper.Graceful.Cancel();
            upper.Cancel.CancelAfter(500);
        }

        public void SendBreak()
        {
            // Does nothing before a session channel exists. The request is not awaited, so its
            // failures are not observed here.
            _ = sessionChannel?.RequestBreakAsync(1000);
        }

        public void SendSignal(int signal)
        {
            // The integer is cast to Signal unchanged, so the caller must pass a value that Signal
            // defines.
            _ = sessionChannel?.RequestSignalAsync((Signal)signal);
        }

        /// <summary>
        /// Reads a 16-bit value in the byte order given by the X11 setup message. 'B' means most
        /// significant byte first, and any other value means least significant first. For the bytes
        /// 0x00 0x12, 'B' gives 18 and the other order gives 4608.
        /// </summary>
        internal static ushort ReadUInt16(Span<byte> data, byte endian)
        {
            return endian == 'B' ? (ushort)((data[0] << 8) + data[1]) : (ushort)((data[1] << 8) + data[0]);
        }
    }
}
