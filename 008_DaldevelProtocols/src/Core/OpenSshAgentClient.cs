/*
 * Speaks the SSH agent protocol to a local agent over a named pipe on Windows or a Unix-domain
 * socket elsewhere. Every public operation first calls ConnectAsync, which returns at once when
 * already connected. It then frames one request as an SSH string (a 4-byte length, then the
 * message type byte and body), sends it with WriteRequest and reads exactly one reply with
 * ReadReplyAsync. Replies keep their length prefix, so parsing starts at offset 4 and checks the
 * type byte before anything else. Failures are logged through upper and raised as FailException
 * with a completion code.
 */
using System.Net.Sockets;

using static Daldevel.Protocols.Core.Ssh;

namespace Daldevel.Protocols.Core
{
    /// <summary>
    /// Requests and replies are matched only by their order on the shared connection, so each
    /// request's reply must be read before another request is written.
    /// </summary>
    internal class OpenSshAgentClient : AgentClient
    {
        private Connection connection;
        private readonly Upper upper;

        /// <summary>
        /// Used by the manager's StopAsync to skip agent cleanup when no connection was ever made.
        /// </summary>
        public override bool IsConnected => connection.Connected;

        public OpenSshAgentClient(Upper upper)
        {
            this.upper = upper;
            if (OperatingSystem.IsWindows())
            {
                connection = new PipeConnection();
            }
            else
            {
                // Despite its name, this connection is opened on a UnixDomainSocketEndPoint in
                // ConnectAsync, not on a TCP address.
                connection = new TcpConnection();
            }
        }

        public async Task AddKeyAsync(
            PublicKey key)
        {
            await ConnectAsync();

            var data = new WorkBuffer(100);
            int patch = data.StartString();
            data.WriteSshInt8(SSH_AGENTC_ADD_IDENTITY);
            // Body of an add request: type byte, the key's identity blob, then its comment as an
            // SSH string.
            key.AppendIdentityBlob(data);
            data.WriteSshString(key.Comment);
            data.CompleteString(patch);

            WriteRequest(data.Span);

            var reply = await ReadReplyAsync();
            int offset = 4; // ignore packet length
            // Any reply type other than SSH_AGENT_SUCCESS, including an agent failure reply,
            // raises FAIL.
            if (reply.Span.ReadSshInt8(ref offset) != SSH_AGENT_SUCCESS)
            {
                upper.LogMessage("Adding key to agent failed");
                throw new FailException(CompletionCode.FAIL);
            }
        }

        public override async Task ConnectAsync()
        {
            // This early return lets every operation call ConnectAsync first without reconnecting.
            if (connection.Connected)
            {
                return;
            }

            if (OperatingSystem.IsWindows())
            {
                // The same configured value is read on both platforms; when empty, Windows falls
                // back to the default OpenSSH agent pipe name.
                string? agentPipe = upper.String(69, 0);
                if (string.IsNullOrEmpty(agentPipe))
                {
                    agentPipe = "openssh-ssh-agent";
                }
                else
                {
                    if (upper.VerboseLevel > 0)
                    {
                        upper.LogVerbose("Using alternative agent pipe");
                    }
                }

                if (upper.VerboseLevel > 0)
                {
                    upper.LogVerbose("Using agent pipe: " + agentPipe);
                }

                await connection.ConnectAsync(agentPipe, 0, NetworkFamilyHint.IPV_ANY, upper.Cancel.Token);
            }
            else
            {
                string? socketPath = upper.String(69, 0);
                if (string.IsNullOrEmpty(socketPath))
                {
                    // A configured path takes precedence over SSH_AUTH_SOCK; only when both are
                    // empty does the method fail with FAIL_INVALID_ARG, before any connection
                    // attempt.
                    socketPath = Environment.GetEnvironmentVariable("SSH_AUTH_SOCK");
                }
                else
                {
                    if (upper.VerboseLevel > 0)
                    {
                        upper.LogVerbose("Using alternative agent socket");
                    }
                }

                if (string.IsNullOrEmpty(socketPath))
                {
                    upper.LogMessage("No path found for agent");
                    throw new FailException(CompletionCode.FAIL_INVALID_ARG);
                }

                if (upper.VerboseLevel > 0)
                {
                    upper.LogVerbose("Using egent socket: " + socketPath);
                }

                var endPoint = new UnixDomainSocketEndPoint(socketPath);

                // Cancelling upper.Cancel aborts a connect that is still pending.
                await connection.ConnectAsync(endPoint, upper.Cancel.Token);
            }
        }

        public override async Task<PublicKey[]> GetKeysAsync()
        {
            await ConnectAsync();
            var data = new WorkBuffer(100);
            int patch = data.StartString();
            data.WriteSshInt8(SSH_AGENTC_REQUEST_IDENTITIES);
            data.CompleteString(patch);

            WriteRequest(data.Span);

            // After the type byte, the reply holds a 4-byte key count followed by that many pairs
            // of key blob and comment, which ParseKeys reads from the slice after the count.
            var reply = await ReadReplyAsync();
            int offset = 4; // ignore packet length
            byte replyType = reply.Span.ReadSshInt8(ref offset);
            if (replyType != SSH_AGENT_IDENTITIES_ANSWER)
            {
                upper.LogMessage($"Received unexpected reply from agent: {replyType}");
                throw new FailException(CompletionCode.FAIL_PROTOCOL_ERROR);
            }

            int count = reply.Span.ReadSshInt32(ref offset);
            if (count == 0)
            {
                upper.LogMessage("Agent has no keys");
                // An empty agent is not an error: an empty array is returned and only a message is
                // logged.
                return Array.Empty<PublicKey>();
            }

            if (upper.VerboseLevel > 0)
            {
                upper.LogVerbose($"Agent has {count} keys");
            }

            return ParseKeys(reply.Span.Slice(offset), count);
        }

        /// <summary>
        /// The offset here is relative to the slice it is given, so it starts at 0. Each key is
        /// wrapped in an OpenSshAgentKey that keeps the raw blob and a reference to this client.
        /// </summary>
        private PublicKey[] ParseKeys(Span<byte> data, int keyCount)
        {
            var keys = new PublicKey[keyCount];
            int offset = 0;
            for (int i = 0; i < keyCount; i++)
            {
                var keyBlob = data.ReadSshString(ref offset);
                string comment = data.ReadSshUtf8String(ref offset);
                var key = PublicKey.PublicFromBlob(keyBlob, upper);
                key.Comment = comment;
                keys[i] = new OpenSshAgentKey(key, keyBlob, this);
            }

            return keys;
        }

        /// <summary>
        /// Reads the 4-byte length first, then exactly that many body bytes into the same buffer at
        /// offset 4. The result therefore holds prefix plus body; for example, a length of 5 yields
        /// 9 bytes. ReadExactlyAsync throws if the stream ends early.
        /// </summary>
        private async Task<WorkBuffer> ReadReplyAsync()
        {
            var buffer = new WorkBuffer(100);
            var mem = buffer.AllocMemory(0, 4);
            await connection.Stream.ReadExactlyAsync(mem);

            int packetLength = buffer.Span.Unpack32(0);

            // A negative value catches a length whose top bit was set when it was read as a signed
            // integer.
            if (packetLength < 0 || packetLength > 1000000)
            {
                upper.LogMessage("Agent reply is too big");
                throw new FailException(CompletionCode.FAIL_REACHED_LIMIT);
            }

            mem = buffer.AllocMemory(4, packetLength);
            await connection.Stream.ReadExactlyAsync(mem);
            return buffer;
        }

        public async Task RemoveAllAsync()
        {
            await ConnectAsync();

            var data = new WorkBuffer(100);
            int patch = data.StartString();
            // This request is the type byte alone, with no body.
            data.WriteSshInt8(SSH_AGENTC_REMOVE_ALL_IDENTITIES);
            data.CompleteString(patch);
            WriteRequest(data.Span);
            var reply = await ReadReplyAsync();
            int offset = 4; // ignore packet length
            if (reply.Span.ReadSshInt8(ref offset) != SSH_AGENT_SUCCESS)
            {
                upper.LogMessage("Removing all keys from agent failed");
                throw new FailException(CompletionCode.FAIL);
            }
        }

        public async Task RemoveKeyAsync(PublicKey key)
        {
            await ConnectAsync();

            var data = new WorkBuffer(100);
            int patch = data.StartString();
            data.WriteSshInt8(SSH_AGENTC_REMOVE_IDENTITY);
            // The removal request carries the key's public blob, not the identity blob sent by
            // AddKeyAsync.
            key.AppendPublicBlob(data);
            data.CompleteString(patch);

            WriteRequest(data.Span);
            var reply = await ReadReplyAsync();
            int offset = 4; // ignore packet length
            if (reply.Span.ReadSshInt8(ref offset) != SSH_AGENT_SUCCESS)
            {
                upper.LogMessage("Removing key from agent failed");
                throw new FailException(CompletionCode.FAIL);
            }
        }

        public override async Task SignAsync(WorkBuffer output, 
            ReadOnlyMemory<byte> blob, ReadOnlyMemory<byte> data, int flags)
        {
            await ConnectAsync();
            var req = new WorkBuffer(100);
            int patch = req.StartString();
            req.WriteSshInt8(SSH_AGENTC_SIGN_REQUEST);
            req.WriteSshString(blob.Span);
            req.WriteSshString(data.Span);
            // Flags are passed to the agent unchanged, after the key blob and the data to sign.
            req.WriteSshInt32(flags);
            req.CompleteString(patch);

            WriteRequest(req.Span);

            var reply = await ReadReplyAsync();
            int offset = 4; // ignore packet length
            byte replyType = reply.Span.ReadSshInt8(ref offset);
            if (replyType != SSH_AGENT_SIGN_RESPONSE)
            {
                upper.LogMessage($"Received unexpected reply from agent: {replyType}");
                throw new FailException(CompletionCode.FAIL_PROTOCOL_ERROR);
            }

            // The signature is copied into output as a new SSH string carrying its own length
            // prefix. Any bytes after it in the reply are ignored.
            output.WriteSshString(reply.Span.ReadSshString(ref offset));
        }

        /// <summary>
        /// The write is synchronous even though callers are async; the reply is then read by
        /// ReadReplyAsync.
        /// </summary>
        private void WriteRequest(ReadOnlySpan<byte> data)
        {
            connection.Stream.Write(data);
        }
    }
}
