/*
 * Runs the client side of an SSH connection over a given stream: it exchanges version lines,
 * negotiates and re-runs key exchange, seals and opens packets with cipher, MAC and zlib,
 * authenticates the user, and multiplexes channels that appear to callers as Streams. ConnectAsync
 * starts the write loop, swaps identification lines and runs the first KexAsync.
 * AuthenticateUserAsync then drives the userauth dialogue, and StartProcessLoop hands every later
 * packet to DispatchPacketAsync, which feeds channel and global handlers. Outgoing messages are
 * built in pooled buffers from InitOutput, sealed by EncryptToOutputQueueAsync and written by
 * WriteLoopAsync through a queue with a byte-count limit. Channels and the connection share
 * AsyncFifo queues: the reader side fills a channel's data, window and reply queues, and channel
 * methods wait on them.
 */
using ICSharpCode.SharpZipLib.Zip.Compression;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X9;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Agreement;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Math.EC;
using Org.BouncyCastle.Security;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Runtime.Versioning;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace Daldevel.Protocols.Core;

/// <summary>
/// Holds one connection's state: negotiated ciphers and MACs, sequence numbers, compression, the
/// channel list and the output pipeline. The single input buffer is shared by every parser, so only
/// one task may read packets at a time.
/// </summary>
internal class Ssh
{
    /// <summary>
    /// One SSH channel seen as a non-seekable Stream. Reads drain the data queue that the process
    /// loop fills, and writes are cut into packets bounded by the peer's max packet size and
    /// window. localId is the channel's index in the owning connection's channel list.
    /// </summary>
    public abstract class Channel : Stream
    {
        /// <summary>
        /// Incoming data chunks queued by AddInputData; a null entry marks EOF, close or the end of
        /// the process loop and makes ReadAsync return 0.
        /// </summary>
        public readonly AsyncFifo<byte[]?> data = new AsyncFifo<byte[]?>();
        /// <summary>
        /// Extended-data chunks, queued only while isExtDataIgnored is false; GetExtendedData
        /// drains them.
        /// </summary>
        public readonly AsyncFifo<byte[]?> errorData = new AsyncFifo<byte[]?>();
        /// <summary>
        /// One 1 or 0 per reply: open confirmation or failure, channel success or failure. Replies
        /// are matched to requests only by order, so each request sent with a reply wanted must be
        /// matched by one GetResult.
        /// </summary>
        public readonly AsyncFifo<int> requestSuccess = new AsyncFifo<int>();
        /// <summary>
        /// Byte counts from the peer's WINDOW_ADJUST messages; WriteToSshAsync takes them only when
        /// the next packet does not fit in the window.
        /// </summary>
        public readonly AsyncFifo<int> remoteWindowUpdate = new AsyncFifo<int>();
        /// <summary>
        /// Chunk that ReadAsync returned only in part; pendingIndex is the offset of its first
        /// unread byte.
        /// </summary>
        public byte[]? pendingBytes;
        public int pendingIndex;
        /// <summary>
        /// Environment.TickCount64 when close was sent; AddChannel reuses the slot only more than
        /// 5000 ms after this.
        /// </summary>
        public long closeRequestSentTick;
        public bool isCloseRequestSent;
        public bool isCloseRequestReceived;
        public bool isEofReceived;
        public bool isEofSent;
        public bool isExtDataIgnored;
        public int localId;
        public int localMaxPacket;
        public int localMaxWindow;
        /// <summary>
        /// Bytes the peer may still send. AddInputData lowers it from the process loop while
        /// AckDataAsync raises it from the reader, hence the Interlocked updates.
        /// </summary>
        public int localWindow;
        public int remoteId;
        public int remoteMaxPacket;
        /// <summary>
        /// Bytes the peer still accepts. Unsigned, so window adjusts can add up to uint.MaxValue,
        /// where WriteToSshAsync clamps the sum.
        /// </summary>
        public uint remoteWindow;
        protected Ssh ssh;
        /// <summary>
        /// Bytes consumed by reads and not yet granted back to the peer as window.
        /// </summary>
        int usedData;

        public Channel(Ssh ssh)
        {
            this.ssh = ssh;
        }

        public override bool CanRead => true;

        public override bool CanSeek => false;

        public override bool CanWrite => true;

        public override long Length => throw new System.NotImplementedException();

        public override long Position
        {
            get => throw new System.NotImplementedException();
            set => throw new System.NotImplementedException();
        }

        /// <summary>
        /// Batches window grants: consumed bytes add up until they reach 1000, then one
        /// WINDOW_ADJUST carries the whole sum and localWindow is raised by the same amount.
        /// Example: reads of 600 and then 500 send nothing at first, then a single adjust of 1100.
        /// </summary>
        public async Task AckDataAsync(int dataSize)
        {
            usedData += dataSize;
            if (usedData < 1000)
                return;
            if (usedData > 0)
            {
                Interlocked.Add(ref localWindow, usedData);
                var output = ssh.InitOutput();
                output.WriteSshInt8(SSH_MSG_CHANNEL_WINDOW_ADJUST);
                output.WriteSshInt32(remoteId);
                output.WriteSshInt32(usedData);
                await ssh.EncryptAsync(output).ConfigureAwait(false);
                if (ssh.upper.VerboseLevel > 3)
                    ssh.upper.LogVerbose($"Sending window adjust: {usedData} {localId}|{remoteId}");
                // Cleared only after the send returns, so if EncryptAsync throws the total stays
                // for the next call.
                usedData = 0;
            }
        }

        /// <summary>
        /// Called by ChannelParseData with non-empty chunks; the window shrinks by the chunk size
        /// when the chunk is queued, not when it is read.
        /// </summary>
        public void AddInputData(byte[] data)
        {
            this.data.Enqueue(data);
            Interlocked.Add(ref localWindow, -data.Length);
        }

        public override void Flush()
        {
        }

        /// <summary>
        /// Waits for the next reply posted by the open-confirmation, open-failure, success or
        /// failure handlers.
        /// </summary>
        public async Task<int> GetResult(CancellationToken cancellationToken)
        {
            return await requestSuccess.DequeueAsync(cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// True only when the EOF flag is set and nothing, not even a queued null marker, is still
        /// waiting in the data queue.
        /// </summary>
        public bool IsEof()
        {
            return data.Count == 0 && isEofReceived;
        }

        /// <summary>
        /// Blocks on ReadAsync for callers of the synchronous Stream API.
        /// </summary>
        public override int Read(byte[] buffer, int offset, int count)
        {
            return ReadAsync(buffer.AsMemory(offset, count)).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Serves the leftover of the previous chunk first, otherwise waits for a new one; each
        /// path copies at most buffer.Length bytes and credits them to the window. Example: a
        /// 5000-byte chunk read with a 2048-byte buffer gives 2048, then 2048 from pendingBytes,
        /// then the last 904.
        /// </summary>
        public override async ValueTask<int> ReadAsync(Memory<byte> buffer, CancellationToken cancellationToken = default)
        {
            if (pendingBytes != null)
            {
                Memory<byte> left = pendingBytes.AsMemory(pendingIndex);
                // Leftover larger than the buffer: fill the buffer and advance the offset, keeping
                // the chunk.
                if (left.Length > buffer.Length)
                {
                    left[..buffer.Length].CopyTo(buffer);
                    pendingIndex += buffer.Length;
                    await AckDataAsync(buffer.Length).ConfigureAwait(false);
                    return buffer.Length;
                }
                // Leftover fits: return all of it and drop the chunk so the next call dequeues a
                // fresh one.
                int leftLength = left.Length;
                left.CopyTo(buffer);
                pendingBytes = null;
                await AckDataAsync(leftLength).ConfigureAwait(false);
                return leftLength;
            }
            var newData = await data.DequeueAsync(cancellationToken).ConfigureAwait(false);
            // Null marker: reported as a zero-length read. The marker is consumed, so a further
            // ReadAsync waits for another entry.
            if (newData == null)
            {
                isEofReceived = true;
                return 0;
            }
            // Chunk larger than the buffer: the rest is kept in pendingBytes for the next read.
            if (newData.Length > buffer.Length)
            {
                var newDataSpan = newData.AsSpan();
                newDataSpan[..buffer.Length].CopyTo(buffer.Span);
                pendingBytes = newData;
                pendingIndex = buffer.Length;
                await AckDataAsync(buffer.Length).ConfigureAwait(false);
                return buffer.Length;
            }
            newData.CopyTo(buffer.Span);
            await AckDataAsync(newData.Length).ConfigureAwait(false);
            return newData.Length;
        }

        /// <summary>
        /// Sends CHANNEL_CLOSE at most once. It also marks EOF as sent, so later writes are
        /// dropped, and stamps the time used by AddChannel's reuse rule.
        /// </summary>
        public async Task RequestCloseAsync()
        {
            if (isCloseRequestSent)
                return;
            // Flags are set before the send, so a second call made while the first is still
            // awaiting returns early.
            closeRequestSentTick = Environment.TickCount64;
            isCloseRequestSent = true;
            isEofSent = true;
            var request = ssh.InitOutput();
            request.WriteSshInt8(SSH_MSG_CHANNEL_CLOSE);
            request.WriteSshInt32(remoteId);
            await ssh.EncryptAsync(request).ConfigureAwait(false);
            if (ssh.upper.VerboseLevel > 1)
                ssh.upper.LogVerbose($"Sending channel close request: {localId}|{remoteId}");
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Sends CHANNEL_EOF at most once; afterwards WriteToSshAsync returns without sending
        /// anything.
        /// </summary>
        public async Task SendEofAsync()
        {
            if (isEofSent)
                return;
            isEofSent = true;
            var request = ssh.InitOutput();
            request.WriteSshInt8(SSH_MSG_CHANNEL_EOF);
            request.WriteSshInt32(remoteId);
            await ssh.EncryptAsync(request).ConfigureAwait(false);
            if (ssh.upper.VerboseLevel > 1)
                ssh.upper.LogVerbose($"Sending channel EOF: {localId}|{remoteId}");
        }

        public override void SetLength(long value)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Synchronous write; blocks on the async path with no cancellation token.
        /// </summary>
        public override void Write(byte[] buffer, int offset, int count)
        {
            WriteToSshAsync(buffer.AsMemory(offset, count), default).GetAwaiter().GetResult();
        }

        public override async ValueTask WriteAsync(ReadOnlyMemory<byte> buffer, CancellationToken cancellationToken = default)
        {
            await WriteToSshAsync(buffer, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Sends one CHANNEL_DATA packet with no window or size check; WriteToSshAsync is the
        /// caller that enforces both.
        /// </summary>
        public async Task WritePacketAsync(ReadOnlyMemory<byte> data)
        {
            var output = ssh.InitOutput();
            output.WriteSshInt8(SSH_MSG_CHANNEL_DATA);
            output.WriteSshInt32(remoteId);
            output.WriteSshString(data.Span);
            await ssh.EncryptAsync(output).ConfigureAwait(false);
            if (ssh.upper.VerboseLevel > 3)
                ssh.upper.LogVerbose($"Sending data request: {data.Length} {localId}|{remoteId}");
        }

        /// <summary>
        /// Splits data into packets of at most remoteMaxPacket bytes and waits for window adjusts
        /// whenever the next packet is larger than the remaining window. Data is dropped without
        /// error once EOF or close has been sent. Example: 70000 bytes, max packet 32768, window
        /// 50000: 32768 goes out (window 17232), the second 32768 waits for an adjust, then the
        /// last 4464 follows.
        /// </summary>
        public async Task WriteToSshAsync(ReadOnlyMemory<byte> data, CancellationToken cancellationToken)
        {
            if (isEofSent || isCloseRequestSent)
                return;
            int index = 0;
            while (index < data.Length)
            {
                // The last packet is whatever remains below remoteMaxPacket.
                int packetSize = data.Length - index > remoteMaxPacket ? remoteMaxPacket : data.Length - index;
                // Loops because one adjust may not be enough; cancelling the token ends the wait
                // with an exception.
                while (packetSize > remoteWindow)
                {
                    int update = await remoteWindowUpdate.DequeueAsync(cancellationToken).ConfigureAwait(false);
                    // Saturating add: an update that would pass uint.MaxValue pins the window at
                    // that value.
                    if (update > uint.MaxValue - remoteWindow)
                        remoteWindow = uint.MaxValue;
                    else
                        remoteWindow += (uint)update;
                }
                await WritePacketAsync(data.Slice(index, packetSize)).ConfigureAwait(false);
                index += packetSize;
                // Cannot go below zero, since the wait loop above left packetSize no larger than
                // remoteWindow.
                remoteWindow -= (uint)packetSize;
            }
        }
    }

    /// <summary>
    /// Session channel: open, pty, shell, exec, subsystem, env, signal, break, agent and X11
    /// requests. Extended data is ignored until AllowExtendedData is called; columnCount and
    /// rowCount hold the last size sent by ResizeTerminalAsync.
    /// </summary>
    public class SessionChannel : Channel
    {
        public int columnCount;
        public int rowCount;

        public SessionChannel(Ssh ssh)
            : base(ssh)
        {
            isExtDataIgnored = true;
        }

        /// <summary>
        /// Takes effect only for extended data that arrives afterwards; chunks received while
        /// ignored were granted back as window but not kept.
        /// </summary>
        public void AllowExtendedData()
        {
            isExtDataIgnored = false;
        }

        /// <summary>
        /// Joins every queued extended-data chunk into one array and empties the queue; the first
        /// pass sums the lengths, the second copies. Returns an empty array when nothing is queued.
        /// </summary>
        public byte[] GetExtendedData()
        {
            int length = 0;
            var buffers = errorData.DequeAll();
            foreach (var buffer in buffers)
            {
                length += buffer.Length;
            }
            var allBuffers = new byte[length];
            int index = 0;
            foreach (var buffer in buffers)
            {
                buffer.CopyTo(allBuffers, index);
                index += buffer.Length;
            }
            return allBuffers;
        }

        /// <summary>
        /// The 0 after the request name is want-reply false, so the server sends no success or
        /// failure and GetResult must not be awaited for this request.
        /// </summary>
        public async Task RequestAgentForwardingAsync()
        {
            var output = ssh.InitOutput();
            output.WriteSshInt8(SSH_MSG_CHANNEL_REQUEST);
            output.WriteSshInt32(remoteId);
            output.WriteSshString(k_auth_agent_req_openssh_com);
            output.WriteSshInt8(0);
            await ssh.EncryptAsync(output).ConfigureAwait(false);
            if (ssh.upper.VerboseLevel > 1)
                ssh.upper.LogVerbose($"Sending agent forwarding request: {localId}|{remoteId}");
        }

        /// <summary>
        /// Sent with want-reply false; the duration goes out unchanged.
        /// </summary>
        public async Task RequestBreakAsync(int breakDuration)
        {
            var output = ssh.InitOutput();
            output.WriteSshInt8(SSH_MSG_CHANNEL_REQUEST);
            output.WriteSshInt32(remoteId);
            output.WriteSshString(k_break);
            output.WriteSshInt8(0);
            output.WriteSshInt32(breakDuration);
            await ssh.EncryptAsync(output).ConfigureAwait(false);
            if (ssh.upper.VerboseLevel > 1)
                ssh.upper.LogVerbose($"Sending break request: {localId}|{remoteId} duration = {breakDuration}");
        }

        /// <summary>
        /// want-reply true: await GetResult to learn whether the server accepted the command.
        /// </summary>
        public async Task RequestCommandAsync(string command)
        {
            var output = ssh.InitOutput();
            output.WriteSshInt8(SSH_MSG_CHANNEL_REQUEST);
            output.WriteSshInt32(remoteId);
            output.WriteSshString(k_exec);
            output.WriteSshInt8(1);
            output.WriteSshString(command);
            await ssh.EncryptAsync(output).ConfigureAwait(false);
            if (ssh.upper.VerboseLevel > 1)
                ssh.upper.LogVerbose($"Sending command request: {localId}|{remoteId} {command}");
        }

        /// <summary>
        /// want-reply true, so one reply lands in requestSuccess; servers may refuse variables they
        /// do not allow.
        /// </summary>
        public async Task RequestEnvAsync(string varName, string value)
        {
            var output = ssh.InitOutput();
            output.WriteSshInt8(SSH_MSG_CHANNEL_REQUEST);
            output.WriteSshInt32(remoteId);
            output.WriteSshString(k_env);
            output.WriteSshInt8(1);
            output.WriteSshString(varName);
            output.WriteSshString(value);
            await ssh.EncryptAsync(output).ConfigureAwait(false);
            if (ssh.upper.VerboseLevel > 1)
                ssh.upper.LogVerbose($"Sending environment variable request: {varName}={value} {localId}|{remoteId}");
        }

        /// <summary>
        /// Opens a session channel with the local id, window and max packet. The answer comes as
        /// OPEN_CONFIRMATION or OPEN_FAILURE and lands in requestSuccess; remoteId is unknown until
        /// then, hence the '-' in the log.
        /// </summary>
        public async Task RequestOpenAsync()
        {
            var output = ssh.InitOutput();
            output.WriteSshInt8(SSH_MSG_CHANNEL_OPEN);
            output.WriteSshString(k_session);
            output.WriteSshInt32(localId);
            output.WriteSshInt32(localWindow);
            output.WriteSshInt32(localMaxPacket);
            await ssh.EncryptAsync(output).ConfigureAwait(false);
            if (ssh.upper.VerboseLevel > 1)
                ssh.upper.LogVerbose($"Sending session channel open request: {localId}|-");
        }

        /// <summary>
        /// want-reply true; await GetResult before writing input meant for the shell.
        /// </summary>
        public async Task RequestShellAsync()
        {
            var output = ssh.InitOutput();
            output.WriteSshInt8(SSH_MSG_CHANNEL_REQUEST);
            output.WriteSshInt32(remoteId);
            output.WriteSshString(k_shell);
            output.WriteSshInt8(1);
            await ssh.EncryptAsync(output).ConfigureAwait(false);
            if (ssh.upper.VerboseLevel > 1)
                ssh.upper.LogVerbose($"Sending shell request: {localId}|{remoteId}");
        }

        /// <summary>
        /// Maps the enum to the wire name, which has no SIG prefix; any value not listed falls back
        /// to ABRT. Sent with want-reply false.
        /// </summary>
        public async Task RequestSignalAsync(Signal signal)
        {
            string signalName = signal switch
            {
                Signal.SIGABRT => k_ABRT,
                Signal.SIGALRM => k_ALRM,
                Signal.SIGFPE => k_FPE,
                Signal.SIGHUP => k_HUP,
                Signal.SIGILL => k_ILL,
                Signal.SIGINT => k_INT,
                Signal.SIGKILL => k_KILL,
                Signal.SIGPIPE => k_PIPE,
                Signal.SIGQUIT => k_QUIT,
                Signal.SIGSEGV => k_SEGV,
                Signal.SIGTERM => k_TERM,
                Signal.SIGUSR1 => k_USR1,
                Signal.SIGUSR2 => k_USR2,
                _ => k_ABRT
            };
            var output = ssh.InitOutput();
            output.WriteSshInt8(SSH_MSG_CHANNEL_REQUEST);
            output.WriteSshInt32(remoteId);
            output.WriteSshString(k_signal);
            output.WriteSshInt8(0);
            output.WriteSshString(signalName);
            await ssh.EncryptAsync(output).ConfigureAwait(false);
            if (ssh.upper.VerboseLevel > 1)
                ssh.upper.LogVerbose($"Sending signal request: {localId}|{remoteId} signal = {signalName}");

        }

        /// <summary>
        /// want-reply true; the subsystem name is sent as given.
        /// </summary>
        public async Task RequestSubsystemAsync(string subsystem)
        {
            var output = ssh.InitOutput();
            output.WriteSshInt8(SSH_MSG_CHANNEL_REQUEST);
            output.WriteSshInt32(remoteId);
            output.WriteSshString(k_subsystem);
            output.WriteSshInt8(1);
            output.WriteSshString(subsystem);
            await ssh.EncryptAsync(output).ConfigureAwait(false);
            if (ssh.upper.VerboseLevel > 1)
                ssh.upper.LogVerbose($"Sending subsystem request: {localId}|{remoteId} {subsystem}");
        }

        /// <summary>
        /// Sizes below 20 columns or 5 rows are raised to those minimums before sending. Pixel
        /// sizes are sent as 0, and the terminal modes go in one length-prefixed string of opcode
        /// and argument pairs.
        /// </summary>
        public async Task RequestTerminalAsync(string terminalType, int columnCount, int rowCount, int[] ttyModes)
        {
            if (columnCount < 20)
                columnCount = 20;
            if (rowCount < 5)
                rowCount = 5;
            var output = ssh.InitOutput();
            output.WriteSshInt8(SSH_MSG_CHANNEL_REQUEST);
            output.WriteSshInt32(remoteId);
            output.WriteSshString(k_pty_req);
            output.WriteSshInt8(1);
            output.WriteSshString(terminalType);
            output.WriteSshInt32(columnCount);
            output.WriteSshInt32(rowCount);
            // Pixel width and height, both 0.
            output.WriteSshInt32(0);
            output.WriteSshInt32(0);
            // Reserves the string's length prefix; CompleteString fills it once the mode bytes are
            // written.
            int modesLenCursor = output.StartString();
            // ttyModes is read as opcode and value pairs; the END opcode has no value and stops
            // the loop. With the default table, five pairs of 1+4 bytes plus the END byte give 26
            // bytes.
            for (int i = 0; i < ttyModes.Length; i++)
            {
                output.WriteSshInt8((byte)ttyModes[i]);
                if (ttyModes[i] == SSH_TTY_OP_END)
                    break;
                // Steps to the argument of the opcode just written.
                i++;
                output.WriteSshInt32(ttyModes[i]);
            }
            output.CompleteString(modesLenCursor);
            await ssh.EncryptAsync(output).ConfigureAwait(false);
            if (ssh.upper.VerboseLevel > 1)
                ssh.upper.LogVerbose($"Sending pty request: {localId}|{remoteId} {terminalType}, {columnCount}x{rowCount}");
        }

        /// <summary>
        /// want-reply true followed by single-connection false; only the cookie's length is logged.
        /// </summary>
        public async Task RequestX11Async(string protocol, string cookie, int screenNumber)
        {
            var output = ssh.InitOutput();
            output.WriteSshInt8(SSH_MSG_CHANNEL_REQUEST);
            output.WriteSshInt32(remoteId);
            output.WriteSshString(k_x11_req);
            output.WriteSshInt8(1);
            output.WriteSshInt8(0);
            output.WriteSshString(protocol);
            output.WriteSshString(cookie);
            output.WriteSshInt32(screenNumber);
            await ssh.EncryptAsync(output).ConfigureAwait(false);
            if (ssh.upper.VerboseLevel > 1)
                ssh.upper.LogVerbose($"Sending X11 forwarding request: {protocol} ({cookie.Length} auth bytes) {localId}|{remoteId}");
        }

        /// <summary>
        /// Clamps like RequestTerminalAsync, then sends window-change only when the clamped size
        /// differs from the last one sent; want-reply false.
        /// </summary>
        public async Task ResizeTerminalAsync(int columnCount, int rowCount)
        {
            if (columnCount < 20)
                columnCount = 20;
            if (rowCount < 5)
                rowCount = 5;
            // Compared after clamping, so 10x3 followed by 15x2 both become 20x5 and only the
            // first one is sent.
            if (columnCount == this.columnCount && rowCount == this.rowCount)
                return;
            this.columnCount = columnCount;
            this.rowCount = rowCount;
            var output = ssh.InitOutput();
            output.WriteSshInt8(SSH_MSG_CHANNEL_REQUEST);
            output.WriteSshInt32(remoteId);
            output.WriteSshString(k_window_change);
            output.WriteSshInt8(0);
            output.WriteSshInt32(this.columnCount);
            output.WriteSshInt32(this.rowCount);
            output.WriteSshInt32(0);
            output.WriteSshInt32(0);
            await ssh.EncryptAsync(output).ConfigureAwait(false);
            if (ssh.upper.VerboseLevel > 2)
                ssh.upper.LogVerbose($"Sending pty size change: {localId}|{remoteId} width = {columnCount} height = {rowCount}");
        }
    }

    /// <summary>
    /// Channel for TCP, X11 or agent forwarding. It is used both for direct-tcpip channels opened
    /// here and for channels the server opens, where ParseOpenChannelAsync fills the address
    /// fields.
    /// </summary>
    public class ForwardChannel : Channel
    {
        public string? connectedAddress;
        public int connectedPort;
        public string? originatorAddress;
        public int originatorPort;

        public ForwardChannel(Ssh ssh)
            : base(ssh)
        {
            isExtDataIgnored = true;
        }

        /// <summary>
        /// Records the target and originator in the fields first, then opens a direct-tcpip channel
        /// to address:port.
        /// </summary>
        public async Task RequestOpenAsync(string address, int port, string sourceAddress, int sourcePort)
        {
            connectedAddress = address;
            originatorAddress = sourceAddress;
            connectedPort = port;
            originatorPort = sourcePort;
            var output = ssh.InitOutput();
            output.WriteSshInt8(SSH_MSG_CHANNEL_OPEN);
            output.WriteSshString(k_direct_tcpip);
            output.WriteSshInt32(localId);
            output.WriteSshInt32(localWindow);
            output.WriteSshInt32(localMaxPacket);
            output.WriteSshString(address);
            output.WriteSshInt32(port);
            output.WriteSshString(sourceAddress);
            output.WriteSshInt32(sourcePort);
            await ssh.EncryptAsync(output).ConfigureAwait(false);
            if (ssh.upper.VerboseLevel > 1)
                ssh.upper.LogVerbose($"Sending forward channel open request: {localId}|- {address}:{port}");
        }
    }

    /// <summary>
    /// Kind of server-opened channel; it picks which New...Tunnel queue receives the channel.
    /// </summary>
    public enum ChannelType
    {
        REVERSE_FORWARDING = 1,
        X11_FORWARDING = 2,
        AGENT_FORWARDING = 3
    }

    /// <summary>
    /// Message-number ranges per protocol layer; DecryptPacketAsync uses SSH_MSG_USERAUTH_MIN to
    /// refuse messages outside the transport layer before keys are set.
    /// </summary>
    public const int SSH_MSG_TRANSPORT_MIN = 0x01;
    public const int SSH_MSG_TRANSPORT_MAX = 0x31;
    public const int SSH_MSG_USERAUTH_MIN = 0x32;
    public const int SSH_MSG_USERAUTH_MAX = 0x4f;
    public const int SSH_MSG_USERAUTH_PER_METHOD_MIN = 0x3c;
    public const int SSH_MSG_CONNECTION_MIN = 0x50;
    public const int SSH_MSG_CONNECTION_MAX = 0x7f;
    public const int SSH_MSG_RESERVED_MIN = 0x80;
    public const int SSH_MSG_RESERVED_MAX = 0xbf;
    public const int SSH_MSG_LOCAL_MIN = 0xc0;
    public const int SSH_MSG_LOCAL_MAX = 0xff;
    public const int SSH_MSG_MIN = SSH_MSG_TRANSPORT_MIN;
    public const int SSH_MSG_MAX = SSH_MSG_LOCAL_MAX;
    public const int SSH_MSG_DISCONNECT = 0x01;
    public const int SSH_MSG_IGNORE = 0x02;
    public const int SSH_MSG_UNIMPLEMENTED = 0x03;
    public const int SSH_MSG_DEBUG = 0x04;
    public const int SSH_MSG_SERVICE_REQUEST = 0x05;
    public const int SSH_MSG_SERVICE_ACCEPT = 0x06;
    public const int SSH_MSG_EXT_INFO = 0x07;
    public const int SSH_MSG_KEXINIT = 0x14;
    public const int SSH_MSG_NEWKEYS = 0x15;
    /// <summary>
    /// Several names share one number because the meaning depends on the negotiated kex or auth
    /// method; each step uses the name that matches it.
    /// </summary>
    public const int SSH_MSG_KEXDH_INIT = 0x1e;
    public const int SSH_MSG_KEXDH_REPLY = 0x1f;
    public const int SSH_MSG_KEX_DH_GEX_REQUEST_OLD = 0x1e;
    public const int SSH_MSG_KEX_DH_GEX_GROUP = 0x1f;
    public const int SSH_MSG_KEX_DH_GEX_INIT = 0x20;
    public const int SSH_MSG_KEX_DH_GEX_REPLY = 0x21;
    public const int SSH_MSG_KEX_DH_GEX_REQUEST = 0x22;
    public const int SSH_MSG_KEX_ECDH_INIT = 0x1e;
    public const int SSH_MSG_KEX_ECDH_REPLY = 0x1f;
    public const int SSH_MSG_USERAUTH_REQUEST = 0x32;
    public const int SSH_MSG_USERAUTH_FAILURE = 0x33;
    public const int SSH_MSG_USERAUTH_SUCCESS = 0x34;
    public const int SSH_MSG_USERAUTH_BANNER = 0x35;
    public const int SSH_MSG_USERAUTH_PK_OK = 0x3c;
    public const int SSH_MSG_USERAUTH_PASSWD_CHANGEREQ = 0x3c;
    public const int SSH_MSG_USERAUTH_INFO_REQUEST = 0x3c;
    public const int SSH_MSG_USERAUTH_INFO_RESPONSE = 0x3d;
    public const int SSH_MSG_USERAUTH_GSSAPI_RESPONSE = 0x3c;
    public const int SSH_MSG_USERAUTH_GSSAPI_TOKEN = 0x3d;
    public const int SSH_MSG_USERAUTH_GSSAPI_EXCHANGE_COMPLETE = 0x3f;
    public const int SSH_MSG_USERAUTH_GSSAPI_ERROR = 0x40;
    public const int SSH_MSG_USERAUTH_GSSAPI_ERRTOK = 0x41;
    public const int SSH_MSG_USERAUTH_GSSAPI_MIC = 0x42;
    public const int SSH_MSG_GLOBAL_REQUEST = 0x50;
    public const int SSH_MSG_REQUEST_SUCCESS = 0x51;
    public const int SSH_MSG_REQUEST_FAILURE = 0x52;
    public const int SSH_MSG_CHANNEL_OPEN = 0x5a;
    public const int SSH_MSG_CHANNEL_OPEN_CONFIRMATION = 0x5b;
    public const int SSH_MSG_CHANNEL_OPEN_FAILURE = 0x5c;
    public const int SSH_MSG_CHANNEL_WINDOW_ADJUST = 0x5d;
    public const int SSH_MSG_CHANNEL_DATA = 0x5e;
    public const int SSH_MSG_CHANNEL_EXTENDED_DATA = 0x5f;
    public const int SSH_MSG_CHANNEL_EOF = 0x60;
    public const int SSH_MSG_CHANNEL_CLOSE = 0x61;
    public const int SSH_MSG_CHANNEL_REQUEST = 0x62;
    public const int SSH_MSG_CHANNEL_SUCCESS = 0x63;
    public const int SSH_MSG_CHANNEL_FAILURE = 0x64;
    /// <summary>
    /// Reason codes carried by DISCONNECT; ParseDisconnect logs a text for each when the peer sent
    /// no message.
    /// </summary>
    public const int SSH_DISCONNECT_HOST_NOT_ALLOWED_TO_CONNECT = 0x01;
    public const int SSH_DISCONNECT_PROTOCOL_ERROR = 0x02;
    public const int SSH_DISCONNECT_KEY_EXCHANGE_FAILED = 0x03;
    public const int SSH_DISCONNECT_HOST_AUTHENTICATION_FAILED = 0x04;
    public const int SSH_DISCONNECT_RESERVED = 0x04;
    public const int SSH_DISCONNECT_MAC_ERROR = 0x05;
    public const int SSH_DISCONNECT_COMPRESSION_ERROR = 0x06;
    public const int SSH_DISCONNECT_SERVICE_NOT_AVAILABLE = 0x07;
    public const int SSH_DISCONNECT_PROTOCOL_VERSION_NOT_SUPPORTED = 0x08;
    public const int SSH_DISCONNECT_HOST_KEY_NOT_VERIFIABLE = 0x09;
    public const int SSH_DISCONNECT_CONNECTION_LOST = 0x0a;
    public const int SSH_DISCONNECT_BY_APPLICATION = 0x0b;
    public const int SSH_DISCONNECT_TOO_MANY_CONNECTIONS = 0x0c;
    public const int SSH_DISCONNECT_AUTH_CANCELLED_BY_USER = 0x0d;
    public const int SSH_DISCONNECT_NO_MORE_AUTH_METHODS_AVAILABLE = 0x0e;
    public const int SSH_DISCONNECT_ILLEGAL_USER_NAME = 0x0f;
    /// <summary>
    /// Reason codes for CHANNEL_OPEN_FAILURE; RespondOpenFailureAsync sends
    /// SSH_OPEN_UNKNOWN_CHANNEL_TYPE for unsupported types.
    /// </summary>
    public const int SSH_OPEN_ADMINISTRATIVELY_PROHIBITED = 0x01;
    public const int SSH_OPEN_CONNECT_FAILED = 0x02;
    public const int SSH_OPEN_UNKNOWN_CHANNEL_TYPE = 0x03;
    public const int SSH_OPEN_RESOURCE_SHORTAGE = 0x04;
    public const int SSH_EXTENDED_DATA_STDERR = 1;
    /// <summary>
    /// Identification line sent first; its bytes (V_C) also enter the exchange hash, so changing it
    /// changes every H.
    /// </summary>
    public const string clientBanner = "SSH-2.0-Daldevel1.0";
    public const string k_none = "none";
    public const string k_ssh_userauth = "ssh-userauth";
    public const string k_ssh_connection = "ssh-connection";
    public const string k_publickey = "publickey";
    public const string k_password = "password";
    public const string k_hostbased = "hostbased";
    public const string k_keyboard_interactive = "keyboard-interactive";
    public const string k_gssapi_with_mic = "gssapi-with-mic";
    public const string k_session = "session";
    public const string k_x11 = "x11";
    public const string k_forwarded_tcpip = "forwarded-tcpip";
    public const string k_direct_tcpip = "direct-tcpip";
    public const string k_tcpip_forward = "tcpip-forward";
    public const string k_cancel_tcpip_forward = "cancel-tcpip-forward";
    public const string k_auth_agent_req_openssh_com = "auth-agent-req@openssh.com";
    public const string k_auth_agent_openssh_com = "auth-agent@openssh.com";
    public const string k_pty_req = "pty-req";
    public const string k_x11_req = "x11-req";
    public const string k_env = "env";
    public const string k_shell = "shell";
    public const string k_exec = "exec";
    public const string k_subsystem = "subsystem";
    public const string k_window_change = "window-change";
    public const string k_xon_xoff = "xon-xoff";
    public const string k_break = "break";
    public const string k_signal = "signal";
    public const string k_exit_status = "exit-status";
    public const string k_exit_signal = "exit-signal";
    public const string k_ABRT = "ABRT";
    public const string k_ALRM = "ALRM";
    public const string k_FPE = "FPE";
    public const string k_HUP = "HUP";
    public const string k_ILL = "ILL";
    public const string k_INT = "INT";
    public const string k_KILL = "KILL";
    public const string k_PIPE = "PIPE";
    public const string k_QUIT = "QUIT";
    public const string k_SEGV = "SEGV";
    public const string k_TERM = "TERM";
    public const string k_USR1 = "USR1";
    public const string k_USR2 = "USR2";
    /// <summary>
    /// Algorithm names as used on the wire. KexAsync switches on the kex names, so a kex name added
    /// to a list also needs a case there.
    /// </summary>
    public const string k_diffie_hellman_group1_sha1 = "diffie-hellman-group1-sha1";
    public const string k_diffie_hellman_group14_sha1 = "diffie-hellman-group14-sha1";
    public const string k_diffie_hellman_group14_sha256 = "diffie-hellman-group14-sha256";
    public const string k_diffie_hellman_group16_sha512 = "diffie-hellman-group16-sha512";
    public const string k_diffie_hellman_group18_sha512 = "diffie-hellman-group18-sha512";
    public const string k_diffie_hellman_group_exchange_sha1 = "diffie-hellman-group-exchange-sha1";
    public const string k_diffie_hellman_group_exchange_sha256 = "diffie-hellman-group-exchange-sha256";
    public const string k_ecdh_sha2_nistp256 = "ecdh-sha2-nistp256";
    public const string k_ecdh_sha2_nistp384 = "ecdh-sha2-nistp384";
    public const string k_ecdh_sha2_nistp521 = "ecdh-sha2-nistp521";
    public const string k_curve25519_sha256 = "curve25519-sha256";
    public const string k_curve25519_sha256_libssh_org = "curve25519-sha256@libssh.org";
    public const string k_3des_cbc = "3des-cbc";
    public const string k_aes256_cbc = "aes256-cbc";
    public const string k_aes192_cbc = "aes192-cbc";
    public const string k_aes128_cbc = "aes128-cbc";
    public const string k_blowfish_cbc = "blowfish-cbc";
    public const string k_twofish256_cbc = "twofish256-cbc";
    public const string k_twofish_cbc = "twofish-cbc";
    public const string k_twofish192_cbc = "twofish192-cbc";
    public const string k_twofish128_cbc = "twofish128-cbc";
    public const string k_serpent256_cbc = "serpent256-cbc";
    public const string k_serpent192_cbc = "serpent192-cbc";
    public const string k_serpent128_cbc = "serpent128-cbc";
    public const string k_arcfour = "arcfour";
    public const string k_idea_cbc = "idea-cbc";
    public const string k_cast128_cbc = "cast128-cbc";
    public const string k_des_cbc = "des-cbc";
    public const string k_rijndael_cbc_lysator_liu_se = "rijndael-cbc@lysator.liu.se";
    public const string k_aes128_ctr = "aes128-ctr";
    public const string k_aes192_ctr = "aes192-ctr";
    public const string k_aes256_ctr = "aes256-ctr";
    public const string k_aes128_gcm_openssh_com = "aes128-gcm@openssh.com";
    public const string k_aes256_gcm_openssh_com = "aes256-gcm@openssh.com";
    public const string k_chacha20_poly1305_openssh_com = "chacha20-poly1305@openssh.com";
    public const string k_hmac_sha1 = "hmac-sha1";
    public const string k_hmac_sha1_96 = "hmac-sha1-96";
    public const string k_hmac_md5 = "hmac-md5";
    public const string k_hmac_md5_96 = "hmac-md5-96";
    public const string k_hmac_sha2_256 = "hmac-sha2-256";
    public const string k_hmac_sha2_512 = "hmac-sha2-512";
    public const string k_hmac_sha1_etm_openssh_com = "hmac-sha1-etm@openssh.com";
    public const string k_hmac_sha1_96_etm_openssh_com = "hmac-sha1-96-etm@openssh.com";
    public const string k_hmac_sha2_256_etm_openssh_com = "hmac-sha2-256-etm@openssh.com";
    public const string k_hmac_sha2_512_etm_openssh_com = "hmac-sha2-512-etm@openssh.com";
    public const string k_hmac_md5_etm_openssh_com = "hmac-md5-etm@openssh.com";
    public const string k_hmac_md5_96_etm_openssh_com = "hmac-md5-96-etm@openssh.com";
    public const string k_umac_64_openssh_com = "umac-64@openssh.com";
    public const string k_umac_128_openssh_com = "umac-128@openssh.com";
    public const string k_umac_64_etm_openssh_com = "umac-64-etm@openssh.com";
    public const string k_umac_128_etm_openssh_com = "umac-128-etm@openssh.com";
    public const string k_pgp_sign_rsa = "pgp-sign-rsa";
    public const string k_pgp_sign_dss = "pgp-sign-dss";
    public const string k_ssh_dss = "ssh-dss";
    public const string k_ssh_rsa = "ssh-rsa";
    public const string k_rsa_sha2_256 = "rsa-sha2-256";
    public const string k_rsa_sha2_512 = "rsa-sha2-512";
    public const string k_ssh_ed25519 = "ssh-ed25519";
    public const string k_sk_ssh_ed25519_openssh_com = "sk-ssh-ed25519@openssh.com";
    public const string k_nistp256 = "nistp256";
    public const string k_nistp384 = "nistp384";
    public const string k_nistp521 = "nistp521";
    public const string k_ecdsa_sha2_nistp256 = "ecdsa-sha2-nistp256";
    public const string k_ecdsa_sha2_nistp384 = "ecdsa-sha2-nistp384";
    public const string k_ecdsa_sha2_nistp521 = "ecdsa-sha2-nistp521";
    public const string k_sk_ecdsa_sha2_nistp256_openssh_com = "sk-ecdsa-sha2-nistp256@openssh.com";
    public const string k_x509v3_sign_rsa = "x509v3-sign-rsa";
    public const string k_x509v3_sign_rsa_sha256_ssh_com = "x509v3-sign-rsa-sha256@ssh.com";
    public const string k_ssh_ed25519_cert_v01_openssh_com = "ssh-ed25519-cert-v01@openssh.com";
    public const string k_ssh_rsa_cert_v01_openssh_com = "ssh-rsa-cert-v01@openssh.com";
    public const string k_rsa_sha2_256_cert_v01_openssh_com = "rsa-sha2-256-cert-v01@openssh.com";
    public const string k_rsa_sha2_512_cert_v01_openssh_com = "rsa-sha2-512-cert-v01@openssh.com";
    public const string k_ssh_dss_cert_v01_openssh_com = "ssh-dss-cert-v01@openssh.com";
    public const string k_ecdsa_sha2_nistp256_cert_v01_openssh_com = "ecdsa-sha2-nistp256-cert-v01@openssh.com";
    public const string k_ecdsa_sha2_nistp384_cert_v01_openssh_com = "ecdsa-sha2-nistp384-cert-v01@openssh.com";
    public const string k_ecdsa_sha2_nistp521_cert_v01_openssh_com = "ecdsa-sha2-nistp521-cert-v01@openssh.com";
    public const string k_zlib = "zlib";
    public const string k_zlib_openssh_com = "zlib@openssh.com";
    public const string k_mit_magic_cookie_1 = "MIT-MAGIC-COOKIE-1";
    /// <summary>
    /// Terminal mode opcodes written by RequestTerminalAsync; opcode 0 ends the list and takes no
    /// argument.
    /// </summary>
    public const int SSH_TTY_OP_END = 0;
    public const int SSH_VINTR = 1;
    public const int SSH_VQUIT = 2;
    public const int SSH_VERASE = 3;
    public const int SSH_VKILL = 4;
    public const int SSH_VEOF = 5;
    public const int SSH_VEOL = 6;
    public const int SSH_VEOL2 = 7;
    public const int SSH_VSTART = 8;
    public const int SSH_VSTOP = 9;
    public const int SSH_VSUSP = 10;
    public const int SSH_VDSUSP = 11;
    public const int SSH_VREPRINT = 12;
    public const int SSH_VWERASE = 13;
    public const int SSH_VLNEXT = 14;
    public const int SSH_VFLUSH = 15;
    public const int SSH_VSWTCH = 16;
    public const int SSH_VSTATUS = 17;
    public const int SSH_VDISCARD = 18;
    public const int SSH_IGNPAR = 30;
    public const int SSH_PARMRK = 31;
    public const int SSH_INPCK = 32;
    public const int SSH_ISTRIP = 33;
    public const int SSH_INLCR = 34;
    public const int SSH_IGNCR = 35;
    public const int SSH_ICRNL = 36;
    public const int SSH_IUCLC = 37;
    public const int SSH_IXON = 38;
    public const int SSH_IXANY = 39;
    public const int SSH_IXOFF = 40;
    public const int SSH_IMAXBEL = 41;
    public const int SSH_IUTF8 = 42;
    public const int SSH_ISIG = 50;
    public const int SSH_ICANON = 51;
    public const int SSH_XCASE = 52;
    public const int SSH_ECHO = 53;
    public const int SSH_ECHOE = 54;
    public const int SSH_ECHOK = 55;
    public const int SSH_ECHONL = 56;
    public const int SSH_NOFLSH = 57;
    public const int SSH_TOSTOP = 58;
    public const int SSH_IEXTEN = 59;
    public const int SSH_ECHOCTL = 60;
    public const int SSH_ECHOKE = 61;
    public const int SSH_PENDIN = 62;
    public const int SSH_OPOST = 70;
    public const int SSH_OLCUC = 71;
    public const int SSH_ONLCR = 72;
    public const int SSH_OCRNL = 73;
    public const int SSH_ONOCR = 74;
    public const int SSH_ONLRET = 75;
    public const int SSH_CS7 = 90;
    public const int SSH_CS8 = 91;
    public const int SSH_PARENB = 92;
    public const int SSH_PARODD = 93;
    public const int TTY_OP_ISPEED = 128;
    public const int TTY_OP_OSPEED = 129;
    /// <summary>
    /// Group-exchange bit sizes; a configured minimum larger than a bound replaces that bound, both
    /// in the request and in the hash.
    /// </summary>
    public const int DHGE_MIN_SIZE = 1024;
    public const int DHGE_PREFERRED_SIZE = 4096;
    public const int DHGE_MAX_SIZE = 8192;
    /// <summary>
    /// Agent protocol message numbers and constraint codes.
    /// </summary>
    public const int SSH1_AGENTC_REQUEST_RSA_IDENTITIES = 1;
    public const int SSH1_AGENTC_RSA_CHALLENGE = 3;
    public const int SSH1_AGENTC_ADD_RSA_IDENTITY = 7;
    public const int SSH1_AGENTC_REMOVE_RSA_IDENTITY = 8;
    public const int SSH1_AGENTC_REMOVE_ALL_RSA_IDENTITIES = 9;
    public const int SSH1_AGENTC_ADD_RSA_ID_CONSTRAINED = 24;
    public const int SSH1_AGENT_RSA_IDENTITIES_ANSWER = 2;
    public const int SSH1_AGENT_RSA_RESPONSE = 4;
    public const int SSH_AGENT_OLD_SIGNATURE = 1;
    public const int SSH_AGENTC_REQUEST_IDENTITIES = 11;
    public const int SSH_AGENTC_SIGN_REQUEST = 13;
    public const int SSH_AGENTC_ADD_IDENTITY = 17;
    public const int SSH_AGENTC_REMOVE_IDENTITY = 18;
    public const int SSH_AGENTC_REMOVE_ALL_IDENTITIES = 19;
    public const int SSH_AGENTC_ADD_ID_CONSTRAINED = 25;
    public const int SSH_AGENTC_ADD_SMARTCARD_KEY = 20;
    public const int SSH_AGENTC_REMOVE_SMARTCARD_KEY = 21;
    public const int SSH_AGENTC_LOCK = 22;
    public const int SSH_AGENTC_UNLOCK = 23;
    public const int SSH_AGENTC_ADD_SMARTCARD_KEY_CONSTRAINED = 26;
    public const int SSH_AGENTC_EXTENSION = 27;
    public const int SSH_AGENT_FAILURE = 5;
    public const int SSH_AGENT_SUCCESS = 6;
    public const int SSH_AGENT_EXTENSION_FAILURE = 28;
    public const int SSH_AGENT_IDENTITIES_ANSWER = 12;
    public const int SSH_AGENT_SIGN_RESPONSE = 14;
    public const int SSH_AGENT_CONSTRAIN_LIFETIME = 1;
    public const int SSH_AGENT_CONSTRAIN_CONFIRM = 2;
    public const int SSH_AGENT_CONSTRAIN_EXTENSION = 255;
    public const int SSH_AGENT_RSA_SHA2_256 = 2;
    public const int SSH_AGENT_RSA_SHA2_512 = 4;
    public const byte SSH_SK_USER_PRESENCE_REQD = 0x01;
    public const byte SSH_SK_USER_VERIFICATION_REQD = 0x04;
    /// <summary>
    /// The server's still-usable methods as flags, plus PARTIAL, set by ParseUserauthFailure.
    /// Values from SUCCESS upward are whole states rather than flags; AuthenticateUserAsync loops
    /// until the value equals SUCCESS, and PROMPT is set while an info request is handled.
    /// </summary>
    [Flags]
    private enum Userauth
    {
        PENDING = 0,
        PARTIAL = 1,
        PASSWORD = 2,
        INTERACTIVE = 4,
        KEY = 8,
        GSSAPI = 16,
        SUCCESS = 0x4000,
        DENIED = SUCCESS | 1,
        PASSWORD_EXPIRED = SUCCESS | 2,
        KEY_OK = SUCCESS | 3,
        PROMPT = SUCCESS | 4,
        BANNER = SUCCESS | 5,
        GSSAPI_RESPONSE = SUCCESS | 6,
        GSSAPI_TOKEN = SUCCESS | 7,
        GSSAPI_ERROR = SUCCESS | 8,
        GSSAPI_TOKEN_ERROR = SUCCESS | 9
    }

    private const int SSH_INTERACTIVE_PROMPT_COUNT_MAX = 10;

    /// <summary>
    /// Negotiates one algorithm: the first name in the client's list that also appears in the
    /// server's list, compared ordinally; isServer picks which list is the client's. Returns null
    /// when nothing matches. A null own list becomes one empty name, which matches only an empty
    /// peer entry. Example: as client, own 'a,b' and peer 'b,a' give 'a'.
    /// </summary>
    public static string? SelectAlgo(string? ownList, string peerList, bool isServer)
    {
        ownList ??= string.Empty;
        var list1 = (isServer ? peerList : ownList).Split(',');
        var list2 = (isServer ? ownList : peerList).Split(',');

        foreach (string algo1 in list1)
        {
            foreach (string algo2 in list2)
            {
                if (string.CompareOrdinal(algo1, algo2) == 0)
                {
                    return algo1;
                }
            }
        }
        return null;
    }

    /// <summary>
    /// True when the server's kex list carries either strict-kex marker as a whole word;
    /// ParseKexInit checks it only on the first kex.
    /// </summary>
    public static bool IsStrict(string kexList)
    {
        return Regex.Match(kexList,
            @"\b(?:kex-strict-s-v00@openssh\.com|kex-strict-s)\b").Success;
    }

    /// <summary>
    /// Server-opened channels queued by kind for the caller. No reply is sent when they are queued,
    /// so the consumer answers with RespondOpenConfirmationAsync or a close.
    /// </summary>
    public AsyncFifo<ForwardChannel> NewAgentTunnel { get; } = new AsyncFifo<ForwardChannel>();
    public AsyncFifo<ForwardChannel> NewRemoteTunnel { get; } = new AsyncFifo<ForwardChannel>();
    public AsyncFifo<ForwardChannel> NewX11Tunnel { get; } = new AsyncFifo<ForwardChannel>();
    /// <summary>
    /// Default terminal modes as opcode and value pairs ending with the END opcode, in the shape
    /// RequestTerminalAsync expects.
    /// </summary>
    public static readonly int[] ttyModes = [
        SSH_VINTR, 3,
        SSH_VERASE, 127,
        SSH_IUTF8, 1,
        TTY_OP_ISPEED, 38400,
        TTY_OP_OSPEED, 38400,
        SSH_TTY_OP_END
    ];
    /// <summary>
    /// Defaults that CreateAlgoLists replaces from settings before every kex.
    /// </summary>
    string cipherList = "aes128-cbc";
    string compressionList = k_none;
    /// <summary>
    /// Indexed by local channel id; AddChannel fills free slots before appending.
    /// </summary>
    readonly List<Channel> channels = new List<Channel>();
    /// <summary>
    /// Current transforms: they start as default instances for the unencrypted first exchange, and
    /// ApplyNewKeysIn and ApplyNewKeysOut replace them after each NEWKEYS.
    /// </summary>
    Cipher cipherIn = new Cipher();
    Cipher cipherOut = new Cipher();
    Compressor? compressionOut;
    string hostKeyList = k_ssh_rsa;
    string kexList = k_diffie_hellman_group14_sha256;
    string macList = k_hmac_sha2_256;
    /// <summary>
    /// The current decrypted packet: 4-byte length, padding-length byte, type, payload and padding.
    /// GetInputType and GetInputPayload read it, so its contents last only until the next
    /// DecryptPacketAsync.
    /// </summary>
    readonly WorkBuffer input = new WorkBuffer(100);
    /// <summary>
    /// One 1 or 0 per REQUEST_SUCCESS or REQUEST_FAILURE; callers of RequestRemoteForwardingAsync
    /// wait on it.
    /// </summary>
    public readonly AsyncFifo<int> globalRequestSuccess = new AsyncFifo<int>();
    SshKeyChain keyChain;
    /// <summary>
    /// Held by DispatchPacketAsync during a peer-started kex and by every EncryptAsync, so ordinary
    /// sends wait until the new keys are in place.
    /// </summary>
    private readonly SemaphoreSlim kexMutex = new SemaphoreSlim(1);
    Hmac macIn = new Hmac();
    Hmac macOut = new Hmac();
    /// <summary>
    /// Serializes EncryptAsync callers so packets are sealed one at a time and sequence numbers
    /// follow queue order.
    /// </summary>
    private readonly SemaphoreSlim mutex = new SemaphoreSlim(1);
    /// <summary>
    /// Pool for plaintext packets from InitOutput; EncryptToOutputQueueAsync returns each one after
    /// sealing it.
    /// </summary>
    readonly WorkBufferPool outputBuffers = new WorkBufferPool();
    readonly WorkBuffer rawInput = new WorkBuffer(100);
    readonly WorkBufferPool rawOutputBuffers = new WorkBufferPool();
    /// <summary>
    /// Sealed packets waiting for WriteLoopAsync; an empty buffer in it tells the loop to stop.
    /// </summary>
    readonly AsyncFifo<WorkBuffer> rawOutputQueue = new AsyncFifo<WorkBuffer>();
    /// <summary>
    /// The byte size of each buffer the write loop wrote, or 0 when the loop failed; the sender
    /// subtracts these from rawOutputQueueSize.
    /// </summary>
    readonly AsyncFifo<int> rawOutputReadCount = new AsyncFifo<int>();
    /// <summary>
    /// Scratch space for computed MACs before they are compared with the received tags.
    /// </summary>
    private readonly byte[] verificationBuffer = new byte[256];
    /// <summary>
    /// Client identification without CR LF, the form the exchange hash takes.
    /// </summary>
    byte[] V_C = Encoding.UTF8.GetBytes(clientBanner);
    /// <summary>
    /// Server identification line without its line ending, captured by ConnectAsync.
    /// </summary>
    byte[] V_S = Array.Empty<byte>();
    /// <summary>
    /// H of the first kex; kept across rekeys and used in key derivation, userauth signatures and
    /// the GSSAPI MIC.
    /// </summary>
    byte[] sessionId = Array.Empty<byte>();
    Decompressor? compressionIn;
    string host;
    ulong incomingPacketCount;
    bool isCompressionDelayedIn;
    bool isCompressionDelayedOut;
    bool isCompressionIn;
    bool isCompressionOut;
    bool isInitialKex = true;
    /// <summary>
    /// False until the first NEWKEYS exchange ends; while false, any message from the userauth
    /// range upward is a protocol error.
    /// </summary>
    bool isKeysNegociated;
    bool isServer;
    /// <summary>
    /// Set from the server's first KEXINIT; it turns on sequence-number resets at NEWKEYS and
    /// forbids other packets during the first exchange.
    /// </summary>
    bool isStrictKex;
    long lastActivityTick;
    ulong outgoingPacketCount;
    /// <summary>
    /// Kex runs started and not finished; LogStatistics reports it when nonzero.
    /// </summary>
    int pendingKex;
    int port;
    Task? processLoopTask;
    /// <summary>
    /// Bytes queued for the write loop and not yet reported as written; drives the 100000-byte
    /// limit.
    /// </summary>
    int rawOutputQueueSize;
    int rekeyCount;
    /// <summary>
    /// rsa-sha2 variant accepted by the server according to server-sig-algs; the last matching
    /// entry in the list wins.
    /// </summary>
    string? rsaPublicAlgo;
    /// <summary>
    /// Packet sequence numbers fed to the MAC and AEAD; they wrap as uint and reset to 0 at NEWKEYS
    /// under strict kex.
    /// </summary>
    uint sequenceIn;
    uint sequenceOut;
    Stream stream;
    ulong totalReceived;
    ulong totalSent;
    Upper upper;
    /// <summary>
    /// Set when the write loop dies, so senders stop waiting for queue room.
    /// </summary>
    bool writeLoopFailed;
    Task? writeLoopTask;

    /// <summary>
    /// host and port serve known-hosts checks and prompts only; all traffic goes through the given
    /// stream.
    /// </summary>
    public Ssh(string host, int port, Stream stream, Upper upper, bool isServer = false)
    {
        this.host = host;
        this.port = port;
        this.stream = stream;
        this.upper = upper;
        this.isServer = isServer;
        keyChain = new SshKeyChain(upper);
    }

    /// <summary>
    /// Per-login userauth state: the settings ids to read for password, key text, certificate, key
    /// path, key password and user, which methods are still worth trying, and the server's latest
    /// method flags.
    /// </summary>
    class Auth
    {
        public int sshPasswordId;
        public int sshKeyTextId;
        public int sshCertTextId;
        public int sshKeyPathId;
        public int sshKeyPasswordId;
        public int userId;
        public bool isFirstPrompt;
        public bool isInteractiveBroken;
        public bool isPasswordAvailable;
        public bool isPromptRequested;
        public bool isPseudoInteractive;
        public bool isTryingEmptyPassword;
        public Userauth userauthFlags;
        public bool tryAuthGssapi;
        public bool tryAuthInteractive;
        public bool tryAuthKey;
        public bool tryAuthPassword;
        public string currentRequest = string.Empty;
        public string user = string.Empty;

        /// <summary>
        /// The ids depend on the hop being authenticated: fixed sets for Main and Proxy, and for
        /// Jump ids built by Helper.IndexedId from base values and the hop index.
        /// </summary>
        public Auth(SshTransport type, int index)
        {
            switch (type)
            {
                case SshTransport.Main:
                    sshPasswordId = 3;
                    sshKeyTextId = 8;
                    sshCertTextId = 58;
                    sshKeyPathId = 9;
                    sshKeyPasswordId = 10;
                    userId = 1;
                    break;
                case SshTransport.Proxy:
                    sshPasswordId = 7;
                    sshKeyTextId = SSH_AGENTC_LOCK;
                    sshCertTextId = SSH_IEXTEN;
                    sshKeyPathId = SSH_AGENTC_UNLOCK;
                    sshKeyPasswordId = SSH1_AGENTC_ADD_RSA_ID_CONSTRAINED;
                    userId = 6;
                    break;
                case SshTransport.Jump:
                    sshPasswordId = Helper.IndexedId(33, index);
                    sshKeyTextId = Helper.IndexedId(29, index);
                    sshCertTextId = Helper.IndexedId(60, index);
                    sshKeyPathId = Helper.IndexedId(30, index);
                    sshKeyPasswordId = Helper.IndexedId(31, index);
                    userId = Helper.IndexedId(32, index);
                    break;
            }
        }
    }

    /// <summary>
    /// Outgoing zlib stream kept for the whole connection, so each packet's output depends on those
    /// before it.
    /// </summary>
    class Compressor
    {
        readonly WorkBuffer buffer;
        readonly ZLibStream stream;

        public Compressor()
        {
            buffer = new WorkBuffer(SSH_MSG_CHANNEL_FAILURE);
            stream = new ZLibStream(buffer, CompressionLevel.Optimal);
        }

        /// <summary>
        /// Compresses the bytes after the 5-byte header (length and padding-length slots), writes 5
        /// placeholder bytes in front, and flushes so this packet's data is emitted now without
        /// ending the stream. Buffers shorter than 5 bytes are left unchanged.
        /// </summary>
        public void Compress(WorkBuffer original)
        {
            if (original.Size < 5)
                return;
            buffer.Clear();
            buffer.SetLength(5);
            buffer.Seek(5, SeekOrigin.Begin);
            stream.Write(original.AsSpan(5));
            stream.Flush();
            // Swap hands the compressed bytes to the caller's buffer, which
            // EncryptToOutputQueueAsync then pads and seals.
            original.Swap(buffer);
        }
    }

    /// <summary>
    /// Inflater kept for the whole connection, since zlib state carries over from packet to packet.
    /// </summary>
    class Decompressor
    {
        readonly Inflater inflater = new Inflater();
        readonly WorkBuffer buffer = new WorkBuffer(100);

        public Decompressor()
        {
        }

        /// <summary>
        /// Inflates the body after the 5-byte header in steps of 4000 bytes, rebuilds the header
        /// with the new length and a padding length of 0, and swaps the result into the caller's
        /// buffer. Throws once the inflated body passes 1 MiB.
        /// </summary>
        public void Decompress(WorkBuffer compressed)
        {
            // Compressed size is the packet length minus the padding and the padding-length byte.
            // Example: length 60 and padding 7 give 60 - 7 - 1 = 52 bytes starting at offset 5.
            int compressedLength = compressed.Span.Unpack32(0) - compressed[4] - 1;
            inflater.SetInput(compressed.ByteArray, 5, compressedLength);
            buffer.Clear();
            int index = 5;
            while (!inflater.IsFinished)
            {
                // Grows the buffer by 4000 bytes at the write position before each inflate call.
                buffer.AllocSpan(index, 4000);
                int count = inflater.Inflate(buffer.ByteArray, index, 4000);
                index += count;
                if (index - 5 > 1024 * 1024)
                    throw new FailException(CompletionCode.FAIL_REACHED_LIMIT, $"Decompressed packet bigger than what can be handled: {index - 5}");
                // Short step: trims the unused tail of the last allocation back to the real end.
                if (count < 4000)
                {
                    buffer.Delete(index);
                    if (count == 0)
                        break; // saves one read
                }
            }
            // The length field counts everything after itself; with padding 0, GetInputPayload
            // reads to the end.
            buffer.Span.Pack32(0, buffer.Size - 4);
            buffer[4] = 0;
            compressed.Swap(buffer);
        }
    }

    /// <summary>
    /// Values of one key exchange: negotiated names, both KEXINIT payloads, host key and signature,
    /// the shared secret K in mpint form and the exchange hash H. Hash starts as SHA-1 and KexAsync
    /// replaces it per method.
    /// </summary>
    class Kex
    {
        public Hash Hash { get; set; } = new Sha1();
        public byte[] HostKeyBlob { get; set; } = Array.Empty<byte>();
        public PublicKey? hostKey;
        public byte[] I_C = Array.Empty<byte>();
        public byte[] I_S = Array.Empty<byte>();
        public byte[] K = Array.Empty<byte>();
        public byte[] H = Array.Empty<byte>();
        public string? selectedCipherIn;
        public string? selectedCipherOut;
        public string? selectedCompressionOut;
        public string? selectedCompressionIn;
        public string? selectedHostKeyAlgo;
        public string? selectedKex;
        public string? selectedMacIn;
        public string? selectedMacOut;
        public byte[] SignatureBlob { get; set; } = Array.Empty<byte>();
    }

    /// <summary>
    /// Reads the configured cipher, host-key, kex and MAC lists; an empty or 'none' list is fatal.
    /// Compression puts zlib first when the compression setting is on and 'none' first otherwise.
    /// </summary>
    void CreateAlgoLists()
    {
        string? algos = upper.String(46, 0);
        if (string.IsNullOrEmpty(algos) || string.CompareOrdinal(algos, k_none) == 0)
            throw new FailException(CompletionCode.SSH_FAIL_NO_ALGO);
        cipherList = algos;
        algos = upper.String(45, 0);
        if (string.IsNullOrEmpty(algos) || string.CompareOrdinal(algos, k_none) == 0)
            throw new FailException(CompletionCode.SSH_FAIL_NO_ALGO);
        hostKeyList = algos;
        algos = upper.String(44, 0);
        if (string.IsNullOrEmpty(algos) || string.CompareOrdinal(algos, k_none) == 0)
            throw new FailException(CompletionCode.SSH_FAIL_NO_ALGO);
        // ext-info-c asks the server for EXT_INFO; the strict-kex markers are added only on the
        // first kex, the only one where ParseKexInit checks the server's answer.
        kexList = algos + ",ext-info-c" + (isInitialKex ? ",kex-strict-c-v00@openssh.com,kex-strict-c" : string.Empty);
        algos = upper.String(47, 0);
        if (string.IsNullOrEmpty(algos) || string.CompareOrdinal(algos, k_none) == 0)
            throw new FailException(CompletionCode.SSH_FAIL_NO_ALGO);
        macList = algos;
        compressionList = upper.Value(CommonProperty.COMPRESSION, 0) > 0 ? "zlib@openssh.com,zlib,none" : "none,zlib@openssh.com,zlib";
    }

    /// <summary>
    /// Asks for the userauth service, gathers credentials, sends a 'none' request to learn the
    /// allowed methods, then calls TryAuthMethodsAsync until the flags equal SUCCESS. Each round
    /// succeeds, narrows the flags from a failure or throws when nothing is left.
    /// </summary>
    public async Task AuthenticateUserAsync(SshTransport type = SshTransport.Main, int index = 0)
    {
        await RequestUserauthAsync().ConfigureAwait(false);
        _ = await DecryptPacketAsync(SSH_MSG_SERVICE_ACCEPT).ConfigureAwait(false);
        ParseServiceAccept();
        var auth = new Auth(type, index);
        await SetupAuthenticationAsync(auth).ConfigureAwait(false);

        // A null answer to the user prompt means cancel.
        auth.user = await upper.InteractiveStringAsync(auth.userId, "User: ", Interactive.Type.ECHO_ON, host).ConfigureAwait(false)
            ?? throw new FailException(CompletionCode.FAIL_ABORTED);
        // The 'none' method either lets the user in directly or returns the list of methods to
        // try.
        await RequestUserauthNoneAsync(auth).ConfigureAwait(false);
        int packetType = await DecryptPacketAsync([SSH_MSG_USERAUTH_SUCCESS, SSH_MSG_USERAUTH_FAILURE]).ConfigureAwait(false);
        if (packetType == SSH_MSG_USERAUTH_SUCCESS)
        {
            ParseUserauthSuccess();
            upper.LogMessage("User accepted by server without authentication");
            return;
        }
        ParseUserauthFailure(auth);
        do
        {
            await TryAuthMethodsAsync(auth).ConfigureAwait(false);
        } while (auth.userauthFlags != Userauth.SUCCESS);
    }

    /// <summary>
    /// Answers one interactive prompt with the stored or prompted password; an empty or missing
    /// value is sent as empty and flagged, so a failure does not reset the stored entry.
    /// </summary>
    private async Task AutoFillAsync(Auth auth, SshInteractive interactive)
    {
        // Auto-fill typed field
        string? password = await upper.InteractiveStringAsync(auth.sshPasswordId, "Password:", Interactive.Type.ECHO_OFF, host).ConfigureAwait(false);
        if (string.IsNullOrEmpty(password))
        {
            auth.isTryingEmptyPassword = true;
            interactive.responses.Add(string.Empty);
        }
        else
        {
            interactive.responses.Add(password);
        }
    }

    /// <summary>
    /// Loads agent keys when the agent setting is on; agent errors are logged and the agent skipped
    /// rather than failing the login.
    /// </summary>
    private async Task CheckAgentAsync(Auth auth)
    {
        if (upper.Value(CommonProperty.USE_AGENT, 0) != 0)
        {
            try
            {
                if (await keyChain.AddAgentAsync().ConfigureAwait(false) > 0)
                {
                    auth.tryAuthKey = true;
                }
            }
            catch (Exception e)
            {
                upper.LogMessage($"Error getting keys from agent: {e.Message}");
                upper.LogMessage("Agent will be ignored");
            }
        }
    }

    /// <summary>
    /// Enables GSSAPI when its setting is on; TryAuthMethodsAsync still needs the server to list
    /// it.
    /// </summary>
    private void CheckGssapi(Auth auth)
    {
        if (upper.Value(CommonProperty.GSSAPI_AUTH, 0) != 0)
        {
            if (upper.VerboseLevel > 0)
                upper.LogVerbose("Using GSSAPI authentication");
            auth.tryAuthGssapi = true;
        }
    }

    /// <summary>
    /// Key text comes from the key-text setting, else from the file named by the key-path setting.
    /// A key that does not parse without a passphrase is retried with the stored key password, or
    /// up to 3 times with prompted ones. tryAuthKey is set whenever the key chain holds any key,
    /// including keys added earlier.
    /// </summary>
    private async Task CheckKeyAsync(Auth auth)
    {
        string? keyPath = null;
        string? keyText = upper.String(auth.sshKeyTextId, 0);
        if (string.IsNullOrEmpty(keyText))
        {
            keyPath = upper.String(auth.sshKeyPathId, 0);
            if (!string.IsNullOrEmpty(keyPath))
            {
                keyText = File.ReadAllText(keyPath);
                if (upper.VerboseLevel > 0)
                    upper.LogVerbose($"Successfuly loaded key: {keyPath}");
            }
        }
        else
        {
            if (upper.VerboseLevel > 0)
                upper.LogVerbose("Using provided key data");
        }

        if (!string.IsNullOrEmpty(keyText))
        {
            var key = PublicKey.ParsePrivate(keyText, null, upper);
            // Null means the key could not be parsed without a passphrase.
            if(key == null)
            {
                if (upper.VerboseLevel > 0)
                    upper.LogVerbose("   the key is passphrase protected");
                string? password = upper.String(auth.sshKeyPasswordId, 0);
                // No stored password: prompt up to 3 times; a null answer aborts the whole login.
                if (password == null)
                {
                    for (int tryCount = 0; tryCount < 3; tryCount++)
                    {
                        password = await upper.InteractiveStringAsync(auth.sshKeyPasswordId, "Key password:", Interactive.Type.ECHO_OFF, string.Empty).ConfigureAwait(false) ?? throw new FailException(CompletionCode.FAIL_ABORTED);
                        key = PublicKey.ParsePrivate(keyText, password, upper);
                        if (key != null)
                            break;
                    }
                }
                else if (password.Length > 0)
                {
                    key = PublicKey.ParsePrivate(keyText, password, upper);
                }
                else
                {
                    // An empty stored password leaves the key unusable and does not prompt.
                    upper.LogMessage("Empty key password provided");
                }
            }
            if (key == null)
            {
                upper.LogMessage("Unable to use the key");
            }
            else
            {
                string? certificate = null;
                // File keys look for '<keyPath>-cert.pub' beside them; text keys take the
                // certificate-text setting instead.
                if (keyPath != null)
                {
                    string certificatePath = $"{keyPath}-cert.pub";
                    if (File.Exists(certificatePath))
                    {
                        certificate = File.ReadAllText(certificatePath);
                        if (upper.VerboseLevel > 0)
                            upper.LogVerbose("Found a matching SSH certificate");
                    }
                }
                else
                {
                    certificate = upper.String(auth.sshCertTextId, 0);
                    if (certificate != null && upper.VerboseLevel > 0)
                        upper.LogVerbose("Using provided SSH certificate");
                }

                if (certificate != null)
                {
                    var cert = Certificate.FromCertText(certificate, key, upper);
                    // The certificate wraps the private key, and the wrapped key is what goes into
                    // the chain.
                    key = PublicKey.From(key, cert);
                }

                keyChain.AddLocal(key);
            }
        }

        if (keyChain.Count > 0)
        {
            auth.tryAuthKey = true;
        }
    }

    /// <summary>
    /// When the smartcard setting is on, splits the provider setting on newlines into library paths
    /// for the key chain; errors are logged and the smartcard skipped.
    /// </summary>
    private void CheckSmartcard(Auth auth)
    {
        if (upper.String(SSH_MSG_USERAUTH_GSSAPI_MIC, 0) != null)
        {
            throw new NotImplementedException();
        }
        if (upper.Value(SSH_NOFLSH, 0) != 0)
        {
            if (upper.VerboseLevel > 0)
                upper.LogVerbose("Trying smartcard authentication");
            string? middleWare = upper.String(SSH_ECHOE, 0);
            if (middleWare != null)
            {
                try
                {
                    var paths = middleWare.Split(['\n'], StringSplitOptions.RemoveEmptyEntries);
                    keyChain.AddSmartcard(paths);
                    auth.tryAuthKey = true;
                }
                catch (Exception e)
                {
                    upper.LogMessage($"Error getting keys from smartcard: {e.Message}");
                    upper.LogMessage("Smartcard will be ignored");
                }
            }
            else
            {
                upper.LogMessage($"Failed to get a smartcard provider list");
            }
        }
    }

    /// <summary>
    /// Shows one server prompt through the host's interactive UI; echo off hides the answer. Cancel
    /// aborts the login, a zero-length answer falls back to a plain string prompt, and an empty
    /// result marks isTryingEmptyPassword.
    /// </summary>
    private async Task InteractiveFillAsync(Auth auth, SshInteractive sshInteractive, int promptIndex)
    {
        var interactive = new Interactive();
        interactive.Host = host;
        interactive.Name = sshInteractive.name;
        interactive.Banner = sshInteractive.banner;
        interactive.Instruction = sshInteractive.instruction;
        interactive.Prompt = sshInteractive.prompts[promptIndex].Item1;
        interactive.IsHideResponse = !sshInteractive.prompts[promptIndex].Item2;
        interactive.IsAuthOnTerminal = upper.IsAuthOnTerminal;
        await upper.InteractiveAsync(interactive).ConfigureAwait(false);
        if (interactive.IsCancel)
            throw new FailException(CompletionCode.FAIL_ABORTED);
        else if (interactive.ResponseLength == 0)
        {
            string? response = await upper.InteractiveStringAsync(0, interactive.localizedPrompt ?? interactive.Prompt, interactive.IsHideResponse ? Interactive.Type.ECHO_OFF : Interactive.Type.ECHO_ON, host).ConfigureAwait(false);
            if (string.IsNullOrEmpty(response))
                auth.isTryingEmptyPassword = true;
            sshInteractive.responses.Add(response ?? string.Empty);
        }
        else
            sshInteractive.responses.Add(interactive.Response);
    }

    /// <summary>
    /// Fills the key chain from GSSAPI, key, agent and smartcard settings in that order.
    /// Interactive and password methods always start enabled; isPasswordAvailable records that a
    /// password is already stored, so a failure will not clear it.
    /// </summary>
    private async Task SetupAuthenticationAsync(Auth auth)
    {
        CheckGssapi(auth);
        await CheckKeyAsync(auth).ConfigureAwait(false);
        await CheckAgentAsync(auth).ConfigureAwait(false);
        CheckSmartcard(auth);

        // A source can set tryAuthKey without having added a key, so the chain count decides.
        if (auth.tryAuthKey && keyChain.Count <= 0)
        {
            upper.LogMessage("No suitable key found for authentication");
            auth.tryAuthKey = false;
        }
        auth.tryAuthInteractive = true;
        auth.tryAuthPassword = true;
        if (!string.IsNullOrEmpty(upper.String(auth.sshPasswordId, 0)))
            auth.isPasswordAvailable = true;
        if (upper.Value(67, 0) != 0)
            auth.isPasswordAvailable = true;
    }
    
    /// <summary>
    /// Runs gssapi-with-mic once: builds 'host@&lt;name&gt;', gets a GSSAPI provider (SSPI as
    /// fallback on Windows), then request, response, token loop and MIC. Returns quietly when no
    /// provider exists or the server refuses an early step; a refusal after the MIC throws unless
    /// it is partial.
    /// </summary>
    private async Task TryAuthGssapiAsync(Auth auth)
    {
        // Cleared first so GSSAPI is tried at most once per login.
        auth.tryAuthGssapi = false;
        var qualifiedServerName = "host@";
        var serverName = upper.String(CommonProperty.GSSAPI_SERVER_NAME, 0);
        if (serverName != null)
        {
            qualifiedServerName += serverName;
        }
        else
        {
            string? host = upper.String(CommonProperty.HOST_NAME, 0);
            if (string.IsNullOrEmpty(host))
                throw new FailException(CompletionCode.FAIL_INVALID_ARG);
            try
            {
                // Resolves the host setting through DNS and uses the canonical HostName as the
                // service host.
                var hostEntry = await Dns.GetHostEntryAsync(host).ConfigureAwait(false);
                qualifiedServerName += hostEntry.HostName; // FQDN
            }
            catch (Exception)
            {
                upper.LogMessage("Could not resolve FQDN for IP. Falling back to host@IP — Kerberos authentication may fail");
                qualifiedServerName += host;
            }
        }
        Gssapi? gssapi = null;
        try
        {
            gssapi = GssapiMit.GetInstance(upper, qualifiedServerName);
#pragma warning disable CA1416 // platform compatibility
            if (OperatingSystem.IsWindows() && gssapi == null)
            {
                gssapi = new GssapiSspi(upper, qualifiedServerName);
                if (upper.VerboseLevel > 1)
                    upper.LogVerbose("Using SSPI");
            }
#pragma warning restore CA1416
            if (gssapi == null)
                return;
            gssapi.SetupMechanisms();
            await RequestUserauthGssapiAsync(auth.user, gssapi).ConfigureAwait(false);
            _ = await DecryptPacketAsync([SSH_MSG_USERAUTH_GSSAPI_RESPONSE, SSH_MSG_USERAUTH_FAILURE]).ConfigureAwait(false);
            if (GetInputType() == SSH_MSG_USERAUTH_FAILURE)
            {
                ParseUserauthFailure(auth);
                upper.LogMessage("GSSAPI authentication failed");
                return;
            }
            ParseUserauthGssapiResponse(auth, gssapi);
            // Tokens go back and forth until ParseUserauthGssapiToken reports an empty token.
            do
            {
                await RequestGssapiTokenAsync(gssapi).ConfigureAwait(false);
                _ = await DecryptPacketAsync([SSH_MSG_USERAUTH_GSSAPI_TOKEN, SSH_MSG_USERAUTH_FAILURE]).ConfigureAwait(false);
                if (GetInputType() == SSH_MSG_USERAUTH_FAILURE)
                {
                    ParseUserauthFailure(auth);
                    upper.LogMessage("GSSAPI authentication failed");
                    return;
                }
            } while(ParseUserauthGssapiToken(gssapi));
            await RequestGssapiMicAsync(auth, gssapi).ConfigureAwait(false);
            _ = await DecryptPacketAsync([SSH_MSG_USERAUTH_SUCCESS, SSH_MSG_USERAUTH_FAILURE]).ConfigureAwait(false);
            if (GetInputType() == SSH_MSG_USERAUTH_SUCCESS)
            {
                if (upper.VerboseLevel > 0)
                    upper.LogVerbose("User authenticated successfuly using GSSAPI");
                auth.userauthFlags = Userauth.SUCCESS;
                return;
            }
        }
        finally
        {
            // The provider is closed on every exit path, the successful return included.
            gssapi?.Close();
        }
        // Reached only when the reply to the MIC was not SUCCESS; input still holds that failure
        // message.
        ParseUserauthFailure(auth);
        if (auth.userauthFlags.HasFlag(Userauth.PARTIAL))
        {
            if (upper.VerboseLevel > 0)
                upper.LogVerbose("User authenticated partially using GSSAPI");
        }
        else
        {
            throw new FailException(CompletionCode.FAIL_PERMISSION_DENIED);
        }
    }

    /// <summary>
    /// For each key, asks whether the server accepts it without a signature, and on PK_OK sends the
    /// signed request. Stops at success or partial success; a key refused at either step moves on
    /// to the next. tryAuthKey is cleared first, so keys get one pass per login.
    /// </summary>
    private async Task TryAuthKeyAsync(Auth auth)
    {
        auth.tryAuthKey = false;

        for (int keyIndex = 0; keyIndex < keyChain.Count; keyIndex++)
        {
            PublicKey key = keyChain.GetKey(keyIndex);
            await RequestUserauthKeyAsync(auth.user, key, false).ConfigureAwait(false);
            _ = await DecryptPacketAsync([SSH_MSG_USERAUTH_PK_OK, SSH_MSG_USERAUTH_FAILURE]).ConfigureAwait(false);
            if (GetInputType() == SSH_MSG_USERAUTH_PK_OK)
            {
                if (upper.VerboseLevel > 0)
                    upper.LogVerbose("Received userauth key ok");

                await RequestUserauthKeyAsync(auth.user, key, true).ConfigureAwait(false);
                _ = await DecryptPacketAsync([SSH_MSG_USERAUTH_SUCCESS, SSH_MSG_USERAUTH_FAILURE]).ConfigureAwait(false);
                if (GetInputType() == SSH_MSG_USERAUTH_SUCCESS)
                {
                    if (upper.VerboseLevel > 0)
                    {
                        if (key.ProviderType == PublicKey.Provider.MEMORY)
                            upper.LogVerbose("User authenticated successfuly by public key");
                        else if (key.ProviderType == PublicKey.Provider.AGENT)
                            upper.LogVerbose("User authenticated successfuly by agent");
                        else if (key.ProviderType == PublicKey.Provider.PKCS11)
                            upper.LogVerbose("User authenticated successfuly by smartcard");
                    }
                    auth.userauthFlags = Userauth.SUCCESS;
                    return;
                }
                else
                {
                    ParseUserauthFailure(auth);
                    if (auth.userauthFlags.HasFlag(Userauth.PARTIAL))
                    {
                        if (upper.VerboseLevel > 0)
                        {
                            if (key.ProviderType == PublicKey.Provider.MEMORY)
                                upper.LogVerbose("User authenticated partially by public key");
                            else if (key.ProviderType == PublicKey.Provider.AGENT)
                                upper.LogVerbose("User authenticated partially by agent");
                            else if (key.ProviderType == PublicKey.Provider.PKCS11)
                                upper.LogVerbose("User authenticated partially by smartcard");
                        }
                        return;
                    }
                    else
                    {
                        upper.LogMessage("Key signature not accepted by server");
                    }
                }
            }
            else
            {
                upper.LogMessage("Key is not accepted by server");
            }
        }
        upper.LogMessage($"No keys accepted by server: {keyChain.Count} tried");
    }

    /// <summary>
    /// Runs one method per call in fixed priority: GSSAPI, public key, password as a
    /// pseudo-interactive step when keyboard-interactive is missing or broken on a terminal,
    /// keyboard-interactive, then plain password. A method runs only if it is still enabled here
    /// and in the server's latest list; if none qualifies, refused methods are logged and the call
    /// throws.
    /// </summary>
    private async Task TryAuthMethodsAsync(Auth auth)
    {
        // Reset each round so only this round's empty answer blocks the stored-password reset.
        auth.isTryingEmptyPassword = false;
        if (auth.tryAuthGssapi && auth.userauthFlags.HasFlag(Userauth.GSSAPI))
        {
            if (upper.VerboseLevel > 0)
                upper.LogVerbose("Starting GSSAPI authentication");
            await TryAuthGssapiAsync(auth).ConfigureAwait(false);
        }
        else if (auth.tryAuthKey && auth.userauthFlags.HasFlag(Userauth.KEY))
        {
            if (upper.VerboseLevel > 0)
                upper.LogVerbose("Starting authentication by key");
            await TryAuthKeyAsync(auth).ConfigureAwait(false);
        }
        else if (upper.IsAuthOnTerminal && (!auth.userauthFlags.HasFlag(Userauth.INTERACTIVE) || auth.isInteractiveBroken)
            && auth.tryAuthPassword && auth.userauthFlags.HasFlag(Userauth.PASSWORD))
        {
            // Same exchange as TryAuthPasswordAsync, with isPseudoInteractive set afterwards.
            if (upper.VerboseLevel > 0)
                upper.LogVerbose("Starting password pseudo interactive authentication");
            string? password = await upper.InteractiveStringAsync(auth.sshPasswordId, "Password: ", Interactive.Type.ECHO_OFF, host).ConfigureAwait(false);
            if (string.IsNullOrEmpty(password))
            {
                auth.isTryingEmptyPassword = true;
                await RequestUserauthPasswordAsync(auth, string.Empty).ConfigureAwait(false);
            }
            else
                await RequestUserauthPasswordAsync(auth, password).ConfigureAwait(false);
            auth.isPseudoInteractive = true;
            auth.tryAuthPassword = false;
            int packetType = await DecryptPacketAsync([SSH_MSG_USERAUTH_FAILURE, SSH_MSG_USERAUTH_SUCCESS]).ConfigureAwait(false);
            if (packetType == SSH_MSG_USERAUTH_SUCCESS)
            {
                ParseUserauthSuccess();
                if (upper.VerboseLevel > 0)
                    upper.LogVerbose("User authenticated successfuly by password");
                auth.userauthFlags = Userauth.SUCCESS;
            }
            else
            {
                ParseUserauthFailure(auth);
                if (auth.userauthFlags.HasFlag(Userauth.PARTIAL))
                {
                    if (upper.VerboseLevel > 0)
                        upper.LogVerbose("User authenticated partially by password");
                }
                else if (!auth.isPasswordAvailable && !auth.isTryingEmptyPassword)
                {
                    // Wrong prompted password: clear the stored entry and enable password again so
                    // the next round prompts anew. Configured or empty passwords are not retried.
                    upper.ResetString(auth.sshPasswordId, 0);
                    auth.tryAuthPassword = true;
                }
            }
        }
        else if (auth.tryAuthInteractive && auth.userauthFlags.HasFlag(Userauth.INTERACTIVE))
        {
            if (upper.VerboseLevel > 0)
                upper.LogVerbose("Starting interactive authentication");
            // isFirstPrompt lets the stored password fill only the first prompt when no expected
            // prompt text is set; isPromptRequested tells whether the server asked anything before
            // failing.
            auth.isFirstPrompt = true;
            auth.isPromptRequested = false;
            await RequestUserauthInteractiveAsync(auth.user, null).ConfigureAwait(false);
            // Disabled up front; only a failure after prompts with a prompted, non-empty password
            // enables it again.
            auth.tryAuthInteractive = false;
            // Each info request is answered and the server replies with another request, success
            // or failure.
            while (true)
            {
                int packetType = await DecryptPacketAsync([SSH_MSG_USERAUTH_FAILURE, SSH_MSG_USERAUTH_SUCCESS, SSH_MSG_USERAUTH_INFO_REQUEST]).ConfigureAwait(false);
                if (packetType == SSH_MSG_USERAUTH_SUCCESS)
                {
                    ParseUserauthSuccess();
                    if (upper.VerboseLevel > 0)
                        upper.LogVerbose("User authenticated successfuly by password interactive");
                    auth.userauthFlags = Userauth.SUCCESS;
                    break;
                }
                else if (packetType == SSH_MSG_USERAUTH_FAILURE)
                {
                    ParseUserauthFailure(auth);
                    if (auth.userauthFlags.HasFlag(Userauth.PARTIAL))
                    {
                        if (upper.VerboseLevel > 0)
                            upper.LogVerbose("User authenticated partially by password interactive");
                    }
                    else
                    {
                        // Failure after prompts: allow a retry with a fresh prompt. Failure
                        // without any prompt marks interactive as broken, which steers the next
                        // round to the pseudo-interactive password path.
                        if (auth.isPromptRequested)
                        {
                            if (!auth.isPasswordAvailable && !auth.isTryingEmptyPassword)
                            {
                                upper.ResetString(auth.sshPasswordId, 0);
                                auth.tryAuthInteractive = true;
                            }
                        }
                        else
                            auth.isInteractiveBroken = true;
                    }
                    break;

                }
                ParseUserauthInfoRequest(auth, out SshInteractive? interactive);

                // Configured password prompt text; when set, only prompts equal to it after
                // trimming are auto-filled.
                string? expectedPasswordPrompt = upper.String(37, 0);
                if (string.IsNullOrEmpty(expectedPasswordPrompt))
                    expectedPasswordPrompt = null;
                else
                    expectedPasswordPrompt = expectedPasswordPrompt.Trim();
                if (upper.IsAuthOnTerminal)
                {
                    if (!string.IsNullOrEmpty(interactive.name))
                        upper.Banner(interactive.name, host);
                    if (!string.IsNullOrEmpty(interactive.instruction))
                        upper.Banner(interactive.instruction, host);
                }
                for (int i = 0; i < interactive.prompts.Count; i++)
                {
                    auth.isPromptRequested = true;

                    string? prompt = interactive.prompts[i].Item1;
                    // With a stored password, fill the matching prompt or, without expected text,
                    // the first prompt of the exchange; every other prompt goes to the user.
                    if (auth.isPasswordAvailable)
                    {
                        if (expectedPasswordPrompt != null)
                        {
                            if (prompt.Trim() == expectedPasswordPrompt)
                            {
                                await AutoFillAsync(auth, interactive).ConfigureAwait(false);
                            }
                            else
                            {
                                await InteractiveFillAsync(auth, interactive, i).ConfigureAwait(false);
                            }
                        }
                        else if (auth.isFirstPrompt)
                        {
                            await AutoFillAsync(auth, interactive).ConfigureAwait(false);
                        }
                        else
                        {
                            await InteractiveFillAsync(auth, interactive, i).ConfigureAwait(false);
                        }
                    }
                    else
                    {
                        await InteractiveFillAsync(auth, interactive, i).ConfigureAwait(false);
                    }
                    auth.isFirstPrompt = false;
                }
                // Answers go in prompt order, one per prompt, since each fill method appends
                // exactly one response.
                await RespondUserauthInteractiveAsync(interactive).ConfigureAwait(false);
                interactive = null;
                // new request follows this response
            }
        }
        else if (auth.tryAuthPassword && auth.userauthFlags.HasFlag(Userauth.PASSWORD))
        {
            await TryAuthPasswordAsync(auth).ConfigureAwait(false);
        }
        else
        {
            // No method left that is both enabled here and accepted by the server.
            upper.LogMessage("No authentication method available");
            if (auth.tryAuthGssapi)
                upper.LogMessage("The server does not accept GSSAPI authentication");
            if (auth.tryAuthKey)
                upper.LogMessage("The server does not accept public key authentication");
            if (auth.tryAuthInteractive)
                upper.LogMessage("The server does not accept interactive authentication");
            if (auth.tryAuthPassword)
                upper.LogMessage("The server does not accept password authentication");
            throw new FailException(CompletionCode.FAIL_PERMISSION_DENIED);
        }
    }

    /// <summary>
    /// Sends one password request; an empty or missing password is sent as empty. On a plain
    /// failure with a prompted, non-empty password the stored entry is reset and password enabled
    /// again, so the next round prompts; configured or empty passwords are tried once.
    /// </summary>
    private async Task TryAuthPasswordAsync(Auth auth)
    {
        if (upper.VerboseLevel > 0)
            upper.LogVerbose("Starting password authentication");
        string? password = await upper.InteractiveStringAsync(auth.sshPasswordId, "Password: ", Interactive.Type.ECHO_OFF, host).ConfigureAwait(false);
        if (string.IsNullOrEmpty(password))
        {
            auth.isTryingEmptyPassword = true;
            await RequestUserauthPasswordAsync(auth, string.Empty).ConfigureAwait(false);
        }
        else
        {
            await RequestUserauthPasswordAsync(auth, password).ConfigureAwait(false);
        }
        auth.tryAuthPassword = false;
        int packetType = await DecryptPacketAsync([SSH_MSG_USERAUTH_FAILURE, SSH_MSG_USERAUTH_SUCCESS]).ConfigureAwait(false);
        if (packetType == SSH_MSG_USERAUTH_SUCCESS)
        {
            ParseUserauthSuccess();
            if (upper.VerboseLevel > 0)
                upper.LogVerbose("User authenticated successfuly by password");
            auth.userauthFlags = Userauth.SUCCESS;
        }
        else
        {
            ParseUserauthFailure(auth);
            if (auth.userauthFlags.HasFlag(Userauth.PARTIAL))
            {
                if (upper.VerboseLevel > 0)
                    upper.LogVerbose("User authenticated partially by password");
            }
            else if (!auth.isPasswordAvailable && !auth.isTryingEmptyPassword)
            {
                upper.ResetString(auth.sshPasswordId, 0);
                auth.tryAuthPassword = true;
            }
        }
    }

    public SshKeyChain KeyChain => keyChain;

    /// <summary>
    /// Sends DISCONNECT, then queues an empty buffer, which WriteLoopAsync takes as its stop
    /// signal; awaiting the loop ensures the disconnect is written before the stream closes.
    /// </summary>
    public async Task CloseAsync()
    {
        await RequestDisconnectAsync(SSH_DISCONNECT_BY_APPLICATION, "Logout").ConfigureAwait(false);
        rawOutputQueue.Enqueue(rawOutputBuffers.Get());
        if (writeLoopTask != null)
            await writeLoopTask.ConfigureAwait(false);
    }

    /// <summary>
    /// True when every channel in the list, reused slots included, has sent close; true for an
    /// empty list.
    /// </summary>
    public bool IsAllChannelClosed()
    {
        lock (channels)
        {
            for (int i = 0; i < channels.Count; i++)
            {
                if (!channels[i].isCloseRequestSent)
                    return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Starts the write loop, sends the client identification with CR LF, then reads lines until
    /// one parses as an SSH identification, skipping any lines before it. Ends with the first kex,
    /// which sends our KEXINIT itself.
    /// </summary>
    public async Task ConnectAsync()
    {
        writeLoopTask = WriteLoopAsync();

        var banner = rawOutputBuffers.Get();
        banner.Append(V_C);
        banner.AppendUtf8("\r\n");
        rawOutputQueue.Enqueue(banner);
        bool bannerFound = false;
        while (!bannerFound)
        {
            rawInput.Clear();
            await Helper.ReadUntilAsync(stream, rawInput, 10, upper.Cancel.Token).ConfigureAwait(false);
            // ParseBanner returns 0 without a line end and a length of 0 for non-SSH lines; only a
            // valid SSH line sets V_S.
            if (ParseBanner(rawInput.Span, out int versionStringLength) != 0 && versionStringLength > 0)
            {
                V_S = rawInput.AsSpan(0, versionStringLength).ToArray();
                bannerFound = true;
            }
        }
        await KexAsync(false).ConfigureAwait(false);
    }

    // Discards packets until the requested one is encountered
    public async Task<int> DecryptPacketAsync(int msg)
    {
        int otherPacketCount = 0;
        while (true)
        {
            await DecryptPacketAsync().ConfigureAwait(false);
            if (GetInputType() == msg)
                return otherPacketCount;
            otherPacketCount++;
            await DispatchPacketAsync().ConfigureAwait(false);
        }
    }

    // Discards packets until one of the requested types is encountered
    public async Task<int> DecryptPacketAsync(int[] messages)
    {
        while (true)
        {
            await DecryptPacketAsync().ConfigureAwait(false);
            int type = GetInputType();
            for (int i = 0; i < messages.Length; i++)
            {
                if (type == messages[i])
                    return messages[i];
            }
            await DispatchPacketAsync().ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Reads and opens one packet into input in one of three forms: MAC over plaintext,
    /// encrypt-then-MAC with the length in clear, or an authenticated cipher that yields the length
    /// itself. It reads one cipher block first to learn the length, then the rest and the tag. Then
    /// it bumps sequenceIn, inflates if needed and refuses non-transport messages before keys
    /// exist.
    /// </summary>
    public async Task DecryptPacketAsync()
    {
        int incomingPacketSize;
        rawInput.Clear();
        input.Clear();

        // First block only: enough to find the packet length.
        await stream.ReadExactlyAsync(rawInput.AllocMemory(0, cipherIn.PacketModulo), upper.Cancel.Token).ConfigureAwait(false);
        if (cipherIn.AuthSize == 0)
        {
            if (macIn.IsEtm)
            {
                // Encrypt-then-MAC: the 4-byte length is plaintext, so it is copied as is; the +4
                // counts the length field itself.
                incomingPacketSize = rawInput.Span.Unpack32(0) + 4;
                var inputMemory = input.AllocMemory(0, 4);
                var packetLength = rawInput.Span;
                packetLength[..4].CopyTo(inputMemory.Span);
            }
            else
            {
                var inputMemory = input.AllocMemory(0, cipherIn.PacketModulo);
                // Decrypts the first block to read the length; input keeps this block, and later
                // decryption continues after it.
                cipherIn.Compute(inputMemory.Span, rawInput.AsSpan(0, cipherIn.PacketModulo));
                incomingPacketSize = input.Span.Unpack32(0) + 4;
                // The whole packet including its length must be a multiple of the block size, e.g.
                // length 28 + 4 = 32 for a 16-byte block.
                if (incomingPacketSize % cipherIn.PacketModulo != 0)
                {
                    upper.LogMessage("Protocol error: unexpected packet size");
                    throw new FailException(CompletionCode.FAIL_PROTOCOL_ERROR);
                }
                byte paddingSize = input[4];
                // Padding must be at least 4 bytes and fit inside the packet.
                if (paddingSize > incomingPacketSize - 4 || paddingSize < 4)
                {
                    upper.LogMessage("Protocol error: unexpected padding size");
                    throw new FailException(CompletionCode.FAIL_PROTOCOL_ERROR);
                }
                if (incomingPacketSize > 1024 * 1024)
                {
                    upper.LogMessage($"Received a packet bigger than what can be handled: {incomingPacketSize}");
                    throw new FailException(CompletionCode.FAIL_REACHED_LIMIT);
                }
            }
        }
        else
        {
            // Authenticated ciphers decode the length themselves, using the sequence number.
            int packetLength = cipherIn.GetPacketLength(sequenceIn, rawInput.Span);
            incomingPacketSize = packetLength + 4 + cipherIn.AuthSize;
        }
        // Total to read is the packet plus the MAC tag; the first block is already in rawInput.
        int remainingIncomingPacketSize = incomingPacketSize + macIn.MacSize;
        var rawInputMemory = rawInput.AllocMemory(0, remainingIncomingPacketSize);

        await stream.ReadExactlyAsync(rawInputMemory[cipherIn.PacketModulo..], upper.Cancel.Token).ConfigureAwait(false);
        // Counts the whole raw packet, MAC included.
        totalReceived += (uint)rawInput.Size;
        if (cipherIn.AuthSize == 0)
        {
            int packetIndex = input.Size;
            // A packet shorter than the block already read cannot be valid.
            if (incomingPacketSize < packetIndex)
            {
                upper.LogMessage("Packet smaller than the cipher's modulo");
                throw new FailException(CompletionCode.FAIL_PROTOCOL_ERROR);
            }
            input.AllocMemory(0, incomingPacketSize);
            if (macIn.IsEtm)
            {
                if (macIn.MacSize > 0)
                {
                    // Encrypt-then-MAC: the MAC covers the encrypted packet, length included, and
                    // is checked before decrypting.
                    macIn.Compute(verificationBuffer, sequenceIn, rawInput.Span[..incomingPacketSize]);

                    if (verificationBuffer.AsSpan(0, macIn.MacSize).SequenceCompareTo(rawInput.Span.Slice(incomingPacketSize, macIn.MacSize)) != 0)
                    {
                        upper.LogMessage("ETM HMAC verification failed");
                        throw new FailException(CompletionCode.FAIL_PROTOCOL_ERROR);
                    }
                }
                // Decrypts everything after the clear length.
                cipherIn.Compute(input.Span[4..], rawInput.Span.Slice(4, incomingPacketSize - 4));
            }
            else
            {
                // Decrypts only the bytes after the first block, which was decrypted earlier.
                cipherIn.Compute(input.Span[packetIndex..], rawInput.Span.Slice(packetIndex, incomingPacketSize - packetIndex));
                if (macIn.MacSize > 0)
                {
                    // MAC over the plaintext packet together with the sequence number.
                    macIn.Compute(verificationBuffer.AsSpan(0, macIn.MacSize), sequenceIn, input.Span);

                    if (verificationBuffer.AsSpan(0, macIn.MacSize).SequenceCompareTo(rawInput.Span.Slice(incomingPacketSize, macIn.MacSize)) != 0)
                    {
                        upper.LogMessage("HMAC verification failed\r\n");
                        throw new FailException(CompletionCode.FAIL_PROTOCOL_ERROR);
                    }
                }
            }
        }
        else
        {
            if (incomingPacketSize < 4 + cipherIn.AuthSize)
            {
                upper.LogMessage("Packet smaller than the cipher's authentication size");
                throw new FailException(CompletionCode.FAIL_PROTOCOL_ERROR);
            }
            int decryptedSize = incomingPacketSize - 4 - cipherIn.AuthSize;
            var inputMemory = input.AllocMemory(0, decryptedSize + 4);
            // Decrypts and checks the tag in one step; the result holds the length and body
            // without the tag.
            cipherIn.Compute(sequenceIn, inputMemory.Span, rawInput.Span, 4, decryptedSize);
        }

        // Incremented only after the packet passed its checks; strict kex resets it at NEWKEYS.
        sequenceIn++;
        compressionIn?.Decompress(input);
        incomingPacketCount++;
        // Before the first kex ends only transport messages (below SSH_MSG_USERAUTH_MIN) are
        // allowed; anything else gets a protocol-error disconnect and a throw.
        if (!isKeysNegociated && GetInputType() >= SSH_MSG_USERAUTH_MIN)
        {
            await RequestDisconnectAsync(SSH_DISCONNECT_PROTOCOL_ERROR,
                $"Unexpected packet type before key exchange is complete").ConfigureAwait(false);
            throw new FailException(CompletionCode.FAIL_PROTOCOL_ERROR);
        }
    }


    /// <summary>
    /// Routes the current packet by type to its parser. Auth and kex replies arriving here are only
    /// logged, and unknown types too. A received KEXINIT starts a rekey under kexMutex, so
    /// EncryptAsync callers wait until it ends.
    /// </summary>
    private async Task DispatchPacketAsync()
    {
        int type = GetInputType();
        switch (type)
        {
            case SSH_MSG_DISCONNECT:
                ParseDisconnect();
                break;
            case SSH_MSG_IGNORE:
                break;
            case SSH_MSG_UNIMPLEMENTED:
                ParseUnimplemented();
                break;
            case SSH_MSG_DEBUG:
                ParseDebug();
                break;
            case SSH_MSG_SERVICE_ACCEPT:
                upper.LogMessage("Unexpected SSH message: SSH_MSG_SERVICE_ACCEPT");
                break;
            case SSH_MSG_EXT_INFO:
                ParseExtensionInfo();
                break;
            case SSH_MSG_KEXINIT:
                await kexMutex.WaitAsync().ConfigureAwait(false);
                try
                {
                    if (upper.VerboseLevel > 1)
                        upper.LogVerbose("Received kex init");
                    // Passes true because this KEXINIT is already in input and must not be waited
                    // for.
                    await KexAsync(true).ConfigureAwait(false);
                }
                finally
                {
                    kexMutex.Release();
                }
                break;
            case SSH_MSG_NEWKEYS:
                upper.LogMessage("Unexpected SSH message: SSH_MSG_NEWKEYS");
                break;
            case SSH_MSG_USERAUTH_FAILURE:
                upper.LogMessage("Unexpected SSH message: SSH_MSG_USERAUTH_FAILURE");
                break;
            case SSH_MSG_USERAUTH_SUCCESS:
                upper.LogMessage("Unexpected SSH message: SSH_MSG_USERAUTH_SUCCESS");
                break;
            case SSH_MSG_USERAUTH_BANNER:
                ParseUserauthBanner();
                break;
            case SSH_MSG_GLOBAL_REQUEST:
                await ParseGlobalRequestAsync().ConfigureAwait(false);
                break;
            case SSH_MSG_REQUEST_SUCCESS:
                if (upper.VerboseLevel > 1)
                    upper.LogVerbose("Received request success");
                globalRequestSuccess.Enqueue(1);
                break;
            case SSH_MSG_REQUEST_FAILURE:
                if (upper.VerboseLevel > 1)
                    upper.LogVerbose("Received request failure");
                globalRequestSuccess.Enqueue(0);
                break;
            case SSH_MSG_CHANNEL_OPEN:
                await ParseOpenChannelAsync().ConfigureAwait(false);
                break;
            case SSH_MSG_CHANNEL_OPEN_CONFIRMATION:
                ChannelParseOpenConfirmation();
                break;
            case SSH_MSG_CHANNEL_OPEN_FAILURE:
                ChannelParseOpenFailure();
                break;
            case SSH_MSG_CHANNEL_WINDOW_ADJUST:
                ChannelParseWindowAdjust();
                break;
            case SSH_MSG_CHANNEL_DATA:
                ChannelParseData();
                break;
            case SSH_MSG_CHANNEL_EXTENDED_DATA:
                await ChannelParseExtendedDataAsync().ConfigureAwait(false);
                break;
            case SSH_MSG_CHANNEL_EOF:
                ChannelParseEof();
                break;
            case SSH_MSG_CHANNEL_CLOSE:
                ChannelParseClose();
                break;
            case SSH_MSG_CHANNEL_REQUEST:
                await ChannelParseRequestAsync().ConfigureAwait(false);
                break;
            case SSH_MSG_CHANNEL_SUCCESS:
                ChannelParseSuccess();
                break;
            case SSH_MSG_CHANNEL_FAILURE:
                ChannelParseFailure();
                break;
            default:
                upper.LogMessage($"Unknown SSH message type: {type}");
                break;
        }
    }

    /// <summary>
    /// Entry point for ordinary sends: takes mutex and then kexMutex, so packets are sealed one at
    /// a time and never during a peer-started rekey. Kex code calls EncryptToOutputQueueAsync
    /// directly because the dispatch path already holds kexMutex.
    /// </summary>
    public async Task EncryptAsync(WorkBuffer output)
    {
        await mutex.WaitAsync(upper.Cancel.Token).ConfigureAwait(false);
        await kexMutex.WaitAsync(upper.Cancel.Token).ConfigureAwait(false);
        try
        {
            await EncryptToOutputQueueAsync(output).ConfigureAwait(false);
        }
        finally
        {
            kexMutex.Release();
            mutex.Release();
        }
    }

    /// <summary>
    /// Seals one packet from InitOutput: compress, pad, encrypt, MAC, queue. The plaintext buffer
    /// goes back to the pool, so callers must not touch it afterwards. Waits while more than 100000
    /// bytes are queued unwritten, unless the write loop failed.
    /// </summary>
    public async Task EncryptToOutputQueueAsync(WorkBuffer output)
    {
        compressionOut?.Compress(output);
        int payloadSize = output.Size;
        // With an authenticated cipher or encrypt-then-MAC the length field is outside the aligned
        // part, so it is left out of the padding math.
        if (cipherOut.AuthSize > 0 || macOut.IsEtm) //if cipher is authenticated, packet length is not included in payload size
        {
            payloadSize -= 4;
        }
        // Padding rounds the aligned part up to the block size with at least 4 bytes. Example with
        // a 16-byte block: payload size 21 gives 16 - 5 = 11; size 30 gives 2, raised to 18.
        int paddingSize = cipherOut.PacketModulo - payloadSize % cipherOut.PacketModulo;
        if (paddingSize < 4)
            paddingSize += cipherOut.PacketModulo;
        // The length excludes its own 4 bytes: total size plus padding minus 4.
        int packetSize = output.Size + paddingSize - 4;
        output.Span.Pack32(0, packetSize);
        output[4] = (byte)paddingSize;
        int paddingOffset = output.Size;
        Span<byte> padding = output.AllocSpan(paddingOffset, paddingSize);
        // Random padding when the cipher has a block size, zeros when BlockSize is 0.
        if (cipherOut.BlockSize != 0)
        {
            RandomNumberGenerator.Fill(padding);
        }
        else
        {
            padding.Clear();
        }

        var rawOutput = rawOutputBuffers.Get();
        if (cipherOut.AuthSize == 0)
        {
            var outputSpan = rawOutput.AllocSpan(rawOutput.Size, output.Size + macOut.MacSize);
            if (macOut.IsEtm)
            {
                // Encrypt-then-MAC: the length stays plain, the body is encrypted and the MAC
                // covers the encrypted packet.
                output.Span[..4].CopyTo(outputSpan);
                cipherOut.Compute(outputSpan[4..], output.Span[4..]);
                macOut.Compute(outputSpan[output.Size..], sequenceOut, outputSpan[..output.Size]);
            }
            else
            {
                // MAC over the plaintext, after encrypting the whole packet.
                cipherOut.Compute(outputSpan, output.Span);
                macOut.Compute(outputSpan[output.Size..], sequenceOut, output.Span);
            }
        }
        else
        {
            var outputSpan = rawOutput.AllocSpan(rawOutput.Size, output.Size + cipherOut.AuthSize);
            // Encrypts the body and appends the tag in one step, with the sequence number.
            cipherOut.Compute(sequenceOut, outputSpan, output.Span, 4, output.Size - 4);
        }
        outputBuffers.Return(output);
        sequenceOut++;
        outgoingPacketCount++;
        // Each written buffer's size arrives on rawOutputReadCount; waiting stops once queued
        // bytes fit under 100000, or when the failed writer sends 0 and sets writeLoopFailed.
        while (!writeLoopFailed && rawOutput.Size + rawOutputQueueSize > 100000)
        {
            // One report per wait, subtracted from the count read before the await.
            int count = rawOutputQueueSize;
            int read = await rawOutputReadCount.DequeueAsync(upper.Cancel.Token).ConfigureAwait(false);
            rawOutputQueueSize = count - read;
        }
        rawOutputQueue.Enqueue(rawOutput);
        rawOutputQueueSize += rawOutput.Size;
    }

    /// <summary>
    /// Builds the transport chain from settings: plain TCP or a proxy, optional no-delay on the
    /// socket, then one ProxySsh layer per jump host, each wrapping the previous, and finally a
    /// gateway wrapper when a pre-connection blob is set.
    /// </summary>
    public static Connection GetConnection(Upper upper)
    {
        if (upper.VerboseLevel > 0)
            upper.LogVerbose("Setting up connection");
        Connection connection;
        var proxyType = DaldevelProtocolsHelper.GetProxyType(upper);

        if (proxyType == ProxyType.PROXY_TYPE_NONE)
        {
            connection = new TcpConnection
            {
                Timeout = (int)upper.Value(CommonProperty.TIMEOUT, 0) * 1000,
                KeepAlive = upper.Value(25, 0) != 0
            };
        }
        else
        {
            if (upper.VerboseLevel > 0)
                upper.LogVerbose($"Using proxy type: {proxyType}");
            Connection tcp = new TcpConnection();
            connection = proxyType switch
            {
                ProxyType.PROXY_TYPE_SOCKS4 => new ProxySocks4(tcp, upper, false),
                ProxyType.PROXY_TYPE_SOCKS4A => new ProxySocks4(tcp, upper, true),
                ProxyType.PROXY_TYPE_SOCKS5 => new ProxySocks5(tcp, upper),
                ProxyType.PROXY_TYPE_HTTP => new ProxyHttp(tcp, upper),
                ProxyType.PROXY_TYPE_LOCAL => OperatingSystem.IsWindows() || OperatingSystem.IsLinux() || OperatingSystem.IsMacOS()
                    ? new ProxyLocal(upper)
                    : throw new FailException(CompletionCode.FAIL_INVALID_ARG, "Proxy local not supported on mobile"),

                _ => throw new FailException(CompletionCode.FAIL_INVALID_ARG),
            };
        }

        if (upper.Value(62, 0) != 0)
        {
            var socket = connection.GetSocket();
            if (socket != null)
            {
                socket.NoDelay = true;
            }
        }

        string? host = upper.String(CommonProperty.JUMP_0_HOST, 0);
        int jumpCount = 0;
        // Jump hosts chain in index order from 0 and stop at the first index with no host.
        while (host != null)
        {
            if (upper.VerboseLevel > 0)
            {
                int port = (int)upper.Value(CommonProperty.JUMP_0_PORT, jumpCount);
                upper.LogVerbose($"Using jump host: {host}:{port}, {jumpCount}");
            }
            connection = new ProxySsh(connection, upper, jumpCount++);
            host = upper.String(CommonProperty.JUMP_0_HOST, jumpCount);
        }
        string? authInfo = upper.String(CommonProperty.PRE_CONNECTION_BLOB, 0);
        if (string.IsNullOrEmpty(authInfo))
        {
            return connection;
        }
        return new DaldevelGateway(connection, upper);
    }

    /// <summary>
    /// Bytes between the type byte and the padding; offset 6 skips length (4), padding length (1)
    /// and type (1). Example: size 32 with padding 10 gives 16 payload bytes from offset 6.
    /// </summary>
    Span<byte> GetInputPayload()
    {
        int paddingSize = input[4];
        return input.AsSpan(6, input.Size - 6 - paddingSize);
    }

    /// <summary>
    /// The type byte sits right after the 5-byte header.
    /// </summary>
    int GetInputType()
    {
        return input[5];
    }

    /// <summary>
    /// Completed task when the process loop was never started.
    /// </summary>
    public Task GetProcessLoopTask()
    {
        return processLoopTask ?? Task.CompletedTask;
    }

    /// <summary>
    /// Pooled buffer with 5 bytes reserved for length and padding length, filled later by
    /// EncryptToOutputQueueAsync; message bytes are appended after them.
    /// </summary>
    WorkBuffer InitOutput()
    {
        var output = outputBuffers.Get();
        output.AllocSpan(0, 5);
        return output;
    }

    public void LogStatistics()
    {
        upper.LogVerbose($"Bytes sent: {totalSent}, Bytes received: {totalReceived}");
        upper.LogVerbose($"Packets sent: {outgoingPacketCount}, Packets received: {incomingPacketCount}");
        upper.LogVerbose($"Kex completed: {rekeyCount}");
        if (pendingKex != 0)
            upper.LogVerbose($"Pending kex: {pendingKex}");
    }

    /// <summary>
    /// Returns the offset just past the first LF, or 0 when there is none. Non-SSH lines return
    /// that offset with a length of 0, so the caller skips them. SSH lines must be under 256 bytes
    /// and version 2.x or 1.99; the length drops the trailing LF or CR LF. Example: 'SSH-2.0-x\r\n'
    /// gives index 11 and length 9.
    /// </summary>
    int ParseBanner(Span<byte> rawInput, out int versionStringLength)
    {
        versionStringLength = 0;
        int index = SearchLineEnd(rawInput);
        if (index < 0)
            return 0;
        string banner = Encoding.UTF8.GetString(rawInput[..index]);
        if (upper.VerboseLevel > 0)
            upper.LogVerbose($"SSH version banner: {banner}");
        if (index < 4 || !banner.StartsWith("SSH-", StringComparison.Ordinal))
            return index;
        if (index > 255)
        {
            upper.LogMessage("SSH ID string is too long");
            throw new FailException(CompletionCode.FAIL_PROTOCOL_ERROR);
        }
        var match = Regex.Match(banner, @"^SSH-(\d+)\.(\d+)");
        if(!match.Success)
        {
            upper.LogMessage("SSH ID string is badly formed");
            throw new FailException(CompletionCode.FAIL_PROTOCOL_ERROR);
        }
        int major = int.Parse(match.Groups[1].Value);
        int minor = int.Parse(match.Groups[2].Value);

        // Accepts major version 2 and the compatibility version 1.99 only.
        if (major != 2 && (major != 1 || minor != 99))
        {
            upper.LogMessage($"Peer supports an incompatible SSH version: {major}.{minor}");
            throw new FailException(CompletionCode.FAIL_NOT_IMPLEMENTED);
        }
        versionStringLength = index;
        // Byte 13 is CR, so a CR LF ending drops two bytes and a bare LF one.
        if (rawInput[index-2] == 13)
            versionStringLength -= 2; // keeps the last crlf of the banner
        else
            versionStringLength -= 1; // keeps the last lf of the banner
        return index;
    }

    /// <summary>
    /// Every 500 ms checks idle time; once nothing has passed for the ping interval it sends an SSH
    /// IGNORE, or the raw ping payload to the given stream when both are set. Does nothing when the
    /// interval is 0 or less, and any exception ends the loop silently.
    /// </summary>
    async Task PingLoopAsync(Stream? stream)
    {
        try
        {
            int pingInterval = (int)upper.Value(CommonProperty.PING_INTERVAL, 0) * 1000;
            if (pingInterval <= 0)
                return;
            byte[]? pingBytes = null;
            string? pingPayload = upper.String(40, 0);
            if (stream != null && !string.IsNullOrEmpty(pingPayload))
                pingBytes = Encoding.UTF8.GetBytes(pingPayload);
            lastActivityTick = Environment.TickCount64;
            while (!upper.Combined.IsCancellationRequested)
            {
                await Task.Delay(500).ConfigureAwait(false);
                // lastActivityTick is refreshed by the write loop and the process loop, so any
                // traffic postpones the next ping.
                if (Environment.TickCount64 - lastActivityTick < pingInterval)
                    continue;
                if (pingBytes == null)
                {
                    await SendNopAsync().ConfigureAwait(false);
                }
                else
                {
                    await stream!.WriteAsync(pingBytes).ConfigureAwait(false);
                }
            }
        }
        catch
        {
            // Task cancellation
        }
    }

    /// <summary>
    /// Background reader after setup: decrypts and dispatches until any exception, then pushes a
    /// null into each channel's data queue so blocked readers see end of stream.
    /// </summary>
    async Task ProcessLoopAsync()
    {
        try
        {
            while (true)
            {
                await DecryptPacketAsync().ConfigureAwait(false);
                await DispatchPacketAsync().ConfigureAwait(false);
                // Marks activity so PingLoopAsync does not ping a busy connection.
                lastActivityTick = Environment.TickCount64;
            }
        }
        catch
        {
            lock (channels)
            {
                foreach (var Channel in channels)
                {
                    Channel.data.Enqueue(null);
                }
            }
        }
    }

    /// <summary>
    /// Returns the length up to and including the first LF, or -1 when none is found.
    /// </summary>
    static int SearchLineEnd(Span<byte> p)
    {
        for (int n = 0; n < p.Length; n++)
        {
            if (p[n] == '\n')
                return n + 1;
        }
        return -1;
    }

    /// <summary>
    /// Runs the ping loop without waiting; errors end only that loop.
    /// </summary>
    public void StartPingLoop(Stream? stream = null)
    {
        _ = Task.Run(async () =>
        {
            await PingLoopAsync(stream).ConfigureAwait(false);
        });
    }

    /// <summary>
    /// Start only after ConnectAsync and authentication, since those read packets from the same
    /// input buffer themselves.
    /// </summary>
    public void StartProcessLoop()
    {
        processLoopTask = Task.Run(ProcessLoopAsync);
    }

    /// <summary>
    /// Writes queued packets in order and reports each size for backpressure. An empty buffer, sent
    /// by CloseAsync, ends the loop. On error it sets writeLoopFailed and reports 0 so a waiting
    /// sender wakes. Either way it logs statistics and closes the stream.
    /// </summary>
    async Task WriteLoopAsync()
    {
        try
        {
            while (true)
            {
                var buffer = await rawOutputQueue.DequeueAsync(upper.Cancel.Token).ConfigureAwait(false);
                if (buffer.Size == 0)
                    break;
                await stream.WriteAsync(buffer.Memory, upper.Cancel.Token).ConfigureAwait(false);
                rawOutputReadCount.Enqueue(buffer.Size);
                totalSent += (uint)buffer.Size;
                rawOutputBuffers.Return(buffer);
                lastActivityTick = Environment.TickCount64;
            }
        }
        catch (Exception e)
        {
            if (!upper.Cancel.IsCancellationRequested)
                upper.LogMessage($"SSH write loop: {e.Message}");
            writeLoopFailed = true;
            rawOutputReadCount.Enqueue(0);   // a sender waiting for room stops waiting
        }
        finally
        {
            LogStatistics();
            stream.Close();
        }
    }

    /// <summary>
    /// Marks close and EOF received and wakes readers with a null chunk. No close is sent back
    /// here, so the channel owner calls RequestCloseAsync; the slot is reused once both sides
    /// closed and 5 s passed.
    /// </summary>
    public void ChannelParseClose()
    {
        var p = GetInputPayload();
        int index = 0;
        int localId = p.ReadSshInt32(ref index);
        if (localId < 0 || localId >= channels.Count)
            throw new FailException(CompletionCode.FAIL_PROTOCOL_ERROR);
        var channel = channels[localId];
        if (upper.VerboseLevel > 1)
            upper.LogVerbose($"Received channel close request: {localId}|{channel.remoteId}");
        channel.isCloseRequestReceived = true;
        channel.isEofReceived = true;
        channel.data.Enqueue(null);
    }

    /// <summary>
    /// Queues the chunk on the channel. Empty chunks are dropped, since a zero-length read from
    /// ReadAsync would look like end of stream.
    /// </summary>
    public void ChannelParseData()
    {
        var p = GetInputPayload();
        int index = 0;
        int localId = p.ReadSshInt32(ref index);
        byte[] data = p.ReadSshString(ref index).ToArray();
        // Ids are list indices, and out-of-range values are a protocol error.
        if (localId < 0 || localId >= channels.Count)
            throw new FailException(CompletionCode.FAIL_PROTOCOL_ERROR);
        var channel = channels[localId];
        if (upper.VerboseLevel > 3)
            upper.LogVerbose($"Received data request: {data.Length} bytes {channel.localId}|{channel.remoteId}");
        if (data.Length == 0)
            return;
        channel.AddInputData(data);
    }

    public void ChannelParseEof()
    {
        var p = GetInputPayload();
        int index = 0;
        int localId = p.ReadSshInt32(ref index);
        if (localId < 0 || localId >= channels.Count)
            throw new FailException(CompletionCode.FAIL_PROTOCOL_ERROR);
        var channel = channels[localId];
        channel.isEofReceived = true;
        if (upper.VerboseLevel > 1)
            upper.LogVerbose($"Received channel EOF: {localId}|{channel.remoteId}");
        channel.data.Enqueue(null);
    }

    /// <summary>
    /// Grants the window back at once, since extended data never passes through ReadAsync, and
    /// keeps the chunk only when the channel accepts extended data.
    /// </summary>
    public async Task ChannelParseExtendedDataAsync()
    {
        var p = GetInputPayload();
        int index = 0;
        int localId = p.ReadSshInt32(ref index);
        int dataType = p.ReadSshInt32(ref index);
        byte[] data = p.ReadSshString(ref index).ToArray();
        if (localId < 0 || localId >= channels.Count)
            throw new FailException(CompletionCode.FAIL_PROTOCOL_ERROR);
        var channel = channels[localId];
        if (upper.VerboseLevel > 1)
            upper.LogVerbose($"Received extended data: {data.Length} bytes {channel.localId}|{channel.remoteId}");
        if (data.Length == 0)
            return;
        var output = InitOutput();
        output.WriteSshInt8(SSH_MSG_CHANNEL_WINDOW_ADJUST);
        output.WriteSshInt32(channel.remoteId);
        output.WriteSshInt32(data.Length);
        if (upper.VerboseLevel > 3)
            upper.LogVerbose($"Sending window adjust: {data.Length} {channel.localId}|{channel.remoteId}");
        if (!channel.isExtDataIgnored)
            channel.errorData.Enqueue(data);
        await EncryptAsync(output).ConfigureAwait(false);
    }

    /// <summary>
    /// Posts 0 for the request waiting in GetResult.
    /// </summary>
    public void ChannelParseFailure()
    {
        var p = GetInputPayload();
        int index = 0;
        int localId = p.ReadSshInt32(ref index);
        if (localId < 0 || localId >= channels.Count)
            throw new FailException(CompletionCode.FAIL_PROTOCOL_ERROR);
        var channel = channels[localId];
        if (upper.VerboseLevel > 1)
            upper.LogVerbose($"Received channel failure: {localId}|{channel.remoteId}");
        channel.requestSuccess.Enqueue(0);
    }

    /// <summary>
    /// Fills the peer's id, window and max packet, then posts 1 for the opener. A max packet above
    /// int.MaxValue reads as negative and is refused.
    /// </summary>
    public void ChannelParseOpenConfirmation()
    {
        var p = GetInputPayload();
        int index = 0;
        int localId = p.ReadSshInt32(ref index);
        int remoteId = p.ReadSshInt32(ref index);
        uint remoteWindow = (uint)p.ReadSshInt32(ref index);
        int remoteMaxPacket = p.ReadSshInt32(ref index);
        if (localId < 0 || localId >= channels.Count)
            throw new FailException(CompletionCode.FAIL_PROTOCOL_ERROR);
        if (remoteMaxPacket < 0)
            throw new FailException(CompletionCode.FAIL_REACHED_LIMIT, $"remote max packet size too big: {(uint)remoteMaxPacket}");
        var channel = channels[localId];
        channel.remoteId = remoteId;
        channel.remoteWindow = remoteWindow;
        channel.remoteMaxPacket = remoteMaxPacket;
        if (upper.VerboseLevel > 1)
            upper.LogVerbose($"Received channel open confirmation: " +
                $"{localId}|{remoteId} WS {channel.localWindow}|{remoteWindow} MPS {channel.localMaxPacket}|{remoteMaxPacket}");
        channel.requestSuccess.Enqueue(1);
    }

    /// <summary>
    /// Marks the channel closed in both directions, stamps the time so its slot can be reused after
    /// 5 s, posts 0 for the opener and a null for readers.
    /// </summary>
    public void ChannelParseOpenFailure()
    {
        var p = GetInputPayload();
        int index = 0;
        int localId = p.ReadSshInt32(ref index);
        int reason = p.ReadSshInt32(ref index);
        string message = p.ReadSshUtf8String(ref index);
        if (localId < 0 || localId >= channels.Count)
            throw new FailException(CompletionCode.FAIL_PROTOCOL_ERROR);
        var channel = channels[localId];
        if (upper.VerboseLevel > 1)
            upper.LogVerbose($"Received channel open failure: {localId}|{channel.remoteId} {reason} {message}");
        channel.closeRequestSentTick = Environment.TickCount64;
        channel.isCloseRequestReceived = true;
        channel.isCloseRequestSent = true;
        channel.isEofReceived = true;
        channel.isEofSent = true;
        channel.requestSuccess.Enqueue(0);
        channel.data.Enqueue(null);
    }

    /// <summary>
    /// Posts 1 for the request waiting in GetResult.
    /// </summary>
    public void ChannelParseSuccess()
    {
        var p = GetInputPayload();
        int index = 0;
        int localId = p.ReadSshInt32(ref index);
        if (localId < 0 || localId >= channels.Count)
            throw new FailException(CompletionCode.FAIL_PROTOCOL_ERROR);
        var channel = channels[localId];
        if (upper.VerboseLevel > 1)
            upper.LogVerbose($"Received channel success: {localId}|{channel.remoteId}");
        channel.requestSuccess.Enqueue(1);
    }

    /// <summary>
    /// Logs exit-status, exit-signal and keepalive requests. Exit status and signal never get a
    /// reply; any other request that wants one gets CHANNEL_FAILURE, since replyType keeps its
    /// initial value.
    /// </summary>
    public async Task ChannelParseRequestAsync()
    {
        byte replyType = SSH_MSG_CHANNEL_FAILURE;
        var p = GetInputPayload();
        int index = 0;
        int localId = p.ReadSshInt32(ref index);
        string channelType = p.ReadSshUtf8String(ref index);
        bool needsReply = p.ReadSshInt8(ref index) != 0;
        if (localId < 0 || localId >= channels.Count)
            throw new FailException(CompletionCode.FAIL_PROTOCOL_ERROR);
        var channel = channels[localId];
        if (string.CompareOrdinal(channelType, k_exit_status) == 0)
        {
            needsReply = false;
            int exitStatus = p.ReadSshInt32(ref index);
            if (upper.VerboseLevel > 1)
                upper.LogVerbose($"Received channel exit status: {localId}|{channel.remoteId} {exitStatus}");
        }
        else if (string.CompareOrdinal(channelType, k_exit_signal) == 0)
        {
            needsReply = false;
            string signal = p.ReadSshUtf8String(ref index);
            // Skips the core-dumped flag.
            p.ReadSshInt8(ref index);
            string message = p.ReadSshUtf8String(ref index);
            if (upper.VerboseLevel > 1)
                upper.LogVerbose($"Received channel exit signal: {localId}|{channel.remoteId} {signal} {message}");
        }
        else if (string.CompareOrdinal(channelType, "keepalive@openssh.com") == 0)
        {
            if (upper.VerboseLevel > 1)
                upper.LogVerbose($"Received keepalive@openssh.com: {localId}|{channel.remoteId}");
        }
        else
        {
            if (upper.VerboseLevel > 1)
                upper.LogVerbose($"Received unknown channel request: {localId}|{channel.remoteId} {channelType}");
        }
        if (needsReply)
        {
            var output = InitOutput();
            output.WriteSshInt8(replyType);
            output.WriteSshInt32(channel.remoteId);
            await EncryptAsync(output).ConfigureAwait(false);
            if (upper.VerboseLevel > 1)
            {
                string replyTypeName = replyType == SSH_MSG_CHANNEL_SUCCESS ? "success" : "failure";
                upper.LogVerbose($"Sent channel reply: {localId}|{channel.remoteId} {replyTypeName}");
            }
        }
    }

    /// <summary>
    /// Queues the increment for WriteToSshAsync; remoteWindow is changed only by the writer.
    /// </summary>
    public void ChannelParseWindowAdjust()
    {
        var p = GetInputPayload();
        int index = 0;
        int localId = p.ReadSshInt32(ref index);
        int data = p.ReadSshInt32(ref index);
        if (localId < 0 || localId >= channels.Count)
            throw new FailException(CompletionCode.FAIL_PROTOCOL_ERROR);
        var channel = channels[localId];
        if (upper.VerboseLevel > 2)
            upper.LogVerbose($"Received window adjust: {localId}|{channel.remoteId} {data}");
        channel.remoteWindowUpdate.Enqueue(data);
    }

    /// <summary>
    /// Returns the new local id: the first slot whose channel closed in both directions more than
    /// 5000 ms ago, or a new slot at the end, so packets still arriving for the old channel within
    /// that time are not taken for the new one.
    /// </summary>
    int AddChannel(Channel newChannel)
    {
        lock (channels)
        {
            int id = channels.Count;
            int i = 0;
            for (; i < id; i++)
            {
                var channel = channels[i];
                if (channel.isCloseRequestReceived && channel.isCloseRequestSent
                    && Environment.TickCount64 - channel.closeRequestSentTick > 5000)
                {
                    channels[i] = newChannel;
                    break;
                }
            }
            if (i == id)
                channels.Add(newChannel);
            return i;
        }
    }

    /// <summary>
    /// Window 200000 and max packet 32000 are what the channel advertises in open and confirmation
    /// messages.
    /// </summary>
    public ForwardChannel NewForwardChannel()
    {
        var forwardChannel = new ForwardChannel(this);
        int localId = AddChannel(forwardChannel);
        forwardChannel.localId = localId;
        forwardChannel.localMaxWindow = 200000;
        forwardChannel.localMaxPacket = 32000;
        forwardChannel.localWindow = forwardChannel.localMaxWindow;
        return forwardChannel;
    }

    /// <summary>
    /// Same limits as forward channels; the channel is in the list before any open request is sent.
    /// </summary>
    public SessionChannel NewSessionChannel()
    {
        var sessionChannel = new SessionChannel(this);
        int localId = AddChannel(sessionChannel);
        sessionChannel.localId = localId;
        sessionChannel.localMaxWindow = 200000;
        sessionChannel.localMaxPacket = 32000;
        sessionChannel.localWindow = sessionChannel.localMaxWindow;
        return sessionChannel;
    }

    /// <summary>
    /// Builds the inbound cipher and MAC from the negotiated names and derives their keys with
    /// MakeNewKey; as client the letters are 'B' for the IV, 'D' for the cipher key and 'F' for the
    /// MAC key. Authenticated ciphers get an empty Hmac.
    /// </summary>
    private void ApplyNewKeysIn(Kex kex)
    {
        cipherIn = Cipher.InitWithName(kex.selectedCipherIn!);
        if (cipherIn.AuthSize == 0)
        {
            macIn = Hmac.InitWithName(kex.selectedMacIn!);
        }
        else
        {
            macIn = new Hmac();
        }
        byte[] macKey = new byte[macIn.KeySize];
        MakeNewKey(kex, macKey, (byte)(isServer ? 'E' : 'F'));
        macIn.SetKey(macKey);
        byte[] cipherKey = new byte[cipherIn.KeySize];
        MakeNewKey(kex, cipherKey, (byte)(isServer ? 'C' : 'D'));
        byte[] iv = new byte[cipherIn.IvSize];
        MakeNewKey(kex, iv, (byte)(isServer ? 'A' : 'B'));
        cipherIn.SetKey(cipherKey, iv, false);
    }

    /// <summary>
    /// Outbound counterpart; as client the letters are 'A', 'C' and 'E'.
    /// </summary>
    private void ApplyNewKeysOut(Kex kex)
    {
        cipherOut = Cipher.InitWithName(kex.selectedCipherOut!);
        if (cipherOut.AuthSize == 0)
        {
            macOut = Hmac.InitWithName(kex.selectedMacOut!);
        }
        else
        {
            macOut = new Hmac();
        }
        byte[] macKey = new byte[macOut.KeySize];
        MakeNewKey(kex, macKey, (byte)(isServer ? 'F' : 'E'));
        macOut.SetKey(macKey);
        byte[] cipherKey = new byte[cipherOut.KeySize];
        MakeNewKey(kex, cipherKey, (byte)(isServer ? 'D' : 'C'));
        byte[] iv = new byte[cipherOut.IvSize];
        MakeNewKey(kex, iv, (byte)(isServer ? 'B' : 'A'));
        cipherOut.SetKey(cipherKey, iv, true);
    }

    /// <summary>
    /// Checks the host key in order: a certificate's CA key through the host callback; the host key
    /// through the callback, which can accept or deny outright; the known-hosts file, CA line first
    /// for certificates; finally the user, who can abort, accept once or remember the key.
    /// </summary>
    private async Task AuthenticateServerAsync(Kex kex)
    {
        string caBase64 = string.Empty;
        PublicKey key = kex.hostKey ?? throw new FailException(CompletionCode.FAIL_PROTOCOL_ERROR);

        if (key.IsCert)
        {
            if (upper.VerboseLevel > 0)
                upper.LogVerbose("Server hostkey is signed by an SSH CA");
            caBase64 = Convert.ToBase64String(key.Cert!.signatureKeyBlob);
            if (await upper.IsServerKnownAsync(caBase64, host, port, true).ConfigureAwait(false) == SshIsServerKnownResponse.ACCEPTED)
            {
                if (upper.VerboseLevel > 0)
                    upper.LogVerbose("Server authenticated by provided CA key");
                return;
            }
        }

        string keyBase64 = PublicKey.Base64Blob(key, true);
        SshIsServerKnownResponse response = await upper.IsServerKnownAsync(keyBase64, host, port, false).ConfigureAwait(false);
        if (response == SshIsServerKnownResponse.ACCEPTED)
        {
            if (upper.VerboseLevel > 0)
                upper.LogVerbose("Server authenticated by provided public key");
            return;
        }
        else if (response == SshIsServerKnownResponse.DENIED)
        {
            upper.LogMessage("Server key mismatch with provided public key");
            throw new FailException(CompletionCode.FAIL_PROTOCOL_ERROR);
        }

        // Use the shared known hosts file
        string khosts = DaldevelProtocols.SshKnownHostsPath ?? KnownHosts.GetKnownHostsPath();

        if (key.IsCert)
        {
            if (KnownHosts.Verify(khosts, host, port, caBase64, true))
            {
                if (upper.VerboseLevel > 0)
                    upper.LogVerbose("Successfully authentified CA key");
                return;
            }
            else
            {
                upper.LogMessage("No @cert-authority directive matching CA key, host key will be verified as a non certified key");
            }
        }

        if (KnownHosts.Verify(khosts, host, port, keyBase64, false))
        {
            if (upper.VerboseLevel > 0)
                upper.LogVerbose("Successfully authentified server");
            return;
        }

        string fingerprint = KnownHosts.FingerprintFromKey(key);
        var auth = await upper.SshServerAuthenticationAsync(fingerprint, SshServerAuthenticationCode.SSH_SERVER_AUTHENTICATION_NOT_KNOWN).ConfigureAwait(false);
        if (auth == SshServerAuthenticationResponse.SSH_SERVER_AUTHENTICATION_ABORT)
        {
            upper.LogMessage("Connection aborted during SSH server authentication");
            throw new FailException(CompletionCode.FAIL_ABORTED);
        }
        else if (auth == SshServerAuthenticationResponse.SSH_SERVER_AUTHENTICATION_REMEMBER)
        {
            KnownHosts.Add(khosts, host, port, key);
            upper.LogMessage($"Added {host}:{port} permanently to the known hosts list");
        }
        else
        {
            upper.LogMessage("Accepting connection to an unidentifed server this one time");
        }
    }

    /// <summary>
    /// X.509 keys must be RSA and take SHA-1 or SHA-256 from the negotiated name; they skip
    /// AuthenticateServerAsync.
    /// </summary>
    private async Task BeginKexAsync(Kex kex)
    {
        bool isAuthenticated = false;
        if (kex.selectedHostKeyAlgo == k_x509v3_sign_rsa ||
            kex.selectedHostKeyAlgo == k_x509v3_sign_rsa_sha256_ssh_com)
        {
            kex.hostKey = PublicKey.PublicFromDer(kex.HostKeyBlob, host, upper);
            if (kex.hostKey == null)
                throw new FailException(CompletionCode.FAIL_PROTOCOL_ERROR);
            if (kex.hostKey.Type != SshKeyType.RSA)
            {
                upper.LogMessage("Server host key type differs from negociated type: " + kex.hostKey.TypeName + " vs " + kex.selectedHostKeyAlgo);
                throw new FailException(CompletionCode.FAIL_PROTOCOL_ERROR);
            }
            isAuthenticated = true; // We trust the x509 system in place, no user check.
            if (kex.selectedHostKeyAlgo == k_x509v3_sign_rsa)
                kex.hostKey.MakeSha1();
            else
                kex.hostKey.MakeSha256();
        }
        else
        {
            // Other keys: the RSA signing hash follows the negotiated name, then the key's
            // signature name must equal that name.
            kex.hostKey = PublicKey.PublicFromBlob(kex.HostKeyBlob, upper);
            string keyType = kex.hostKey.AlgoName;
            if (keyType == k_ssh_rsa_cert_v01_openssh_com)
            {
                if (kex.selectedHostKeyAlgo == k_rsa_sha2_256_cert_v01_openssh_com)
                    kex.hostKey.MakeSha256();
                else if (kex.selectedHostKeyAlgo == k_rsa_sha2_512_cert_v01_openssh_com)
                    kex.hostKey.MakeSha512();
            }
            else if (keyType == k_ssh_rsa)
            {
                if (kex.selectedHostKeyAlgo == k_rsa_sha2_256)
                    ((RsaKey)kex.hostKey).MakeSha256();
                else if (kex.selectedHostKeyAlgo == k_rsa_sha2_512)
                    ((RsaKey)kex.hostKey).MakeSha512();
            }
            var algoName = kex.hostKey.AlgoSignatureName;
            if (algoName != kex.selectedHostKeyAlgo)
            { 
                upper.LogMessage("Server host key type differs from negociated type " + algoName + " vs " + kex.selectedHostKeyAlgo);
                throw new FailException(CompletionCode.FAIL_PROTOCOL_ERROR);
            }
        }

        if(!isAuthenticated)
            await AuthenticateServerAsync(kex).ConfigureAwait(false);
    }

    /// <summary>
    /// Verifies the server's signature over H with the host key; the signature's algorithm name
    /// must equal the key's. Runs after BeginKexAsync, which checked the key and set its hash
    /// variant.
    /// </summary>
    private void FinalizeKex(Kex kex)
    {
        if (kex.hostKey == null)
            throw new FailException(CompletionCode.FAIL);
        int index = 0;
        var signatureBlob = kex.SignatureBlob.AsSpan();
        string algoName = signatureBlob.ReadSshUtf8String(ref index);
        var signature = signatureBlob.ReadSshString(ref index);
        if (string.CompareOrdinal(algoName, kex.hostKey.SignatureName) != 0)
        {
            upper.LogMessage($"Server signature does not match server key: {algoName} signature vs {kex.hostKey.SignatureName} key");
            throw new FailException(CompletionCode.FAIL_PROTOCOL_ERROR);
        }
        if (!kex.hostKey.Verify(signature, kex.H))
        {
            upper.LogMessage("Host signature verification failed");
            throw new FailException(CompletionCode.FAIL_PROTOCOL_ERROR);
        }
    }

    /// <summary>
    /// Under strict kex, during the first exchange, any packet other than the expected kex message
    /// is fatal; rekeys and non-strict peers allow them.
    /// </summary>
    void CheckStrictIntegrity(int nonKexPacketCount)
    {
        // strict integrity requirement
        if (isStrictKex && isInitialKex && nonKexPacketCount > 0)
        {
            upper.LogMessage("Strict kex error");
            throw new FailException(CompletionCode.FAIL_PROTOCOL_ERROR);
        } 
    }

    /// <summary>
    /// Runs one key exchange: send KEXINIT, read the server's unless it started, negotiate, choose
    /// compression, run the method for K and H, verify the host, then NEWKEYS each way. Outbound
    /// keys switch right after our NEWKEYS is queued and inbound keys after theirs is read.
    /// </summary>
    private async Task KexAsync(bool isKexInitReceived)
    {
        pendingKex++;
        CreateAlgoLists();
        var kex = new Kex();
        await RequestKexInitAsync(kex, kexList, hostKeyList, cipherList, macList, compressionList).ConfigureAwait(false);
        int nonKexPacketCount = 0;
        if (!isKexInitReceived)
        {
            nonKexPacketCount = await DecryptPacketAsync(SSH_MSG_KEXINIT).ConfigureAwait(false);
            if (upper.VerboseLevel > 1)
                upper.LogVerbose("Received kex init");
        }
        ParseKexInit(kex);
        CheckStrictIntegrity(nonKexPacketCount);
        if (kex.selectedCompressionIn == k_zlib)
        {
            isCompressionIn = true;
        }
        else if (kex.selectedCompressionIn == k_zlib_openssh_com)
        {
            isCompressionIn = true;
            if (isInitialKex)
                isCompressionDelayedIn = true;
        }

        if (kex.selectedCompressionOut == k_zlib)
        {
            isCompressionOut = true;
        }
        else if (kex.selectedCompressionOut == k_zlib_openssh_com)
        {
            isCompressionOut = true;
            if (isInitialKex)
                isCompressionDelayedOut = true;
        }

        switch (kex.selectedKex)
        {
            case k_curve25519_sha256:
            case k_curve25519_sha256_libssh_org:
                kex.Hash = new Sha256();
                await Ed25519KexAsync(kex).ConfigureAwait(false);
                break;
            case k_ecdh_sha2_nistp256:
                kex.Hash = new Sha256();
                await EcdhKexAsync(EcdsaKey.GetEcParams(EcdsaKey.Curve.P256), kex).ConfigureAwait(false);
                break;
            case k_ecdh_sha2_nistp384:
                kex.Hash = new Sha384();
                await EcdhKexAsync(EcdsaKey.GetEcParams(EcdsaKey.Curve.P384), kex).ConfigureAwait(false);
                break;
            case k_ecdh_sha2_nistp521:
                kex.Hash = new Sha512();
                await EcdhKexAsync(EcdsaKey.GetEcParams(EcdsaKey.Curve.P521), kex).ConfigureAwait(false);
                break;
            case k_diffie_hellman_group_exchange_sha256:
                kex.Hash = new Sha256();
                await DhgeKexAsync(kex).ConfigureAwait(false);
                break;
            case k_diffie_hellman_group16_sha512:
                kex.Hash = new Sha512();
                await DiffieHellmanKexAsync(DHStandardGroups.rfc3526_4096, kex).ConfigureAwait(false);
                break;
            case k_diffie_hellman_group18_sha512:
                kex.Hash = new Sha512();
                await DiffieHellmanKexAsync(DHStandardGroups.rfc3526_8192, kex).ConfigureAwait(false);
                break;
            case k_diffie_hellman_group14_sha256:
                kex.Hash = new Sha256();
                await DiffieHellmanKexAsync(DHStandardGroups.rfc3526_2048, kex).ConfigureAwait(false);
                break;
            case k_diffie_hellman_group14_sha1:
                kex.Hash = new Sha1();
                await DiffieHellmanKexAsync(DHStandardGroups.rfc3526_2048, kex).ConfigureAwait(false);
                break;
            case k_diffie_hellman_group_exchange_sha1:
                kex.Hash = new Sha1();
                await DhgeKexAsync(kex).ConfigureAwait(false);
                break;
            case k_diffie_hellman_group1_sha1:
                kex.Hash = new Sha1();
                await DiffieHellmanKexAsync(DHStandardGroups.rfc2409_1024, kex).ConfigureAwait(false);
                break;
            default:
                throw new FailException(CompletionCode.FAIL, "Unsupported kex: " + kex.selectedKex);
        }
        // Only the first kex sets sessionId; rekeys keep it.
        if (sessionId.Length == 0)
            sessionId = kex.H;
        await BeginKexAsync(kex).ConfigureAwait(false);
        FinalizeKex(kex);

        // NEWKEYS is sealed with the old keys, so the switch comes after queuing it.
        var output = InitOutput();
        output.WriteSshInt8(SSH_MSG_NEWKEYS);
        await EncryptToOutputQueueAsync(output).ConfigureAwait(false);
        if (upper.VerboseLevel > 1)
            upper.LogVerbose("Sending new keys message");
        ApplyNewKeysOut(kex);
        if (isStrictKex) // strict key exchange reset
            sequenceOut = 0;
        if (isCompressionOut && !isCompressionDelayedOut)
            compressionOut = new Compressor();
        // Packets arriving before the peer's NEWKEYS are still opened with the old inbound keys.
        nonKexPacketCount = await DecryptPacketAsync(SSH_MSG_NEWKEYS).ConfigureAwait(false);
        if (upper.VerboseLevel > 1)
            upper.LogVerbose("Received new keys message");
        CheckStrictIntegrity(nonKexPacketCount);
        ApplyNewKeysIn(kex);
        if (isCompressionIn && !isCompressionDelayedIn)
            compressionIn = new Decompressor();
        if (isStrictKex) // strict key exchange reset
            sequenceIn = 0;
        isInitialKex = false;
        isKeysNegociated = true;
        rekeyCount++;
        pendingKex--;
    }

    /// <summary>
    /// Derives key material as HASH(K || H || letter || session id), extended while short by HASH(K
    /// || H || all bytes so far); K is already mpint-encoded. Example: SHA-256 and a 64-byte key
    /// take 32 bytes from the first hash and 32 from a second hash over K, H and those 32 bytes.
    /// </summary>
    private void MakeNewKey(Kex kex, Span<byte> key, byte keyMod)
    {
        var hashd = kex.Hash;
        hashd.Init();
        hashd.Update(kex.K);
        hashd.Update(kex.H);
        hashd.Update(new ReadOnlySpan<byte>(in keyMod));
        hashd.Update(sessionId);
        byte[] hashedKey = hashd.Finish();

        if (key.Length <= hashd.Size)
        {
            var hashKey = hashedKey.AsSpan(0, key.Length);
            hashKey.CopyTo(key);
        }
        else
        {
            int keyIndex = 0;
            do
            {
                var hashKey = hashedKey.AsSpan();
                hashKey.CopyTo(key[keyIndex..]);
                keyIndex += hashd.Size;
                hashd.Init();
                hashd.Update(kex.K);
                hashd.Update(kex.H);
                hashd.Update(key[..keyIndex]);
                hashedKey = hashd.Finish();
            } while (key.Length - keyIndex > hashd.Size);
            var lastHashKey = hashedKey.AsSpan(0, key.Length - keyIndex);
            lastHashKey.CopyTo(key[keyIndex..]);
        }
    }

    /// <summary>
    /// Fixed-group exchange: a fresh key pair, e sent to the server, then the reply gives K and H.
    /// </summary>
    async Task DiffieHellmanKexAsync(DHParameters parameters, Kex kex)
    {
        var dhParams = new DHKeyGenerationParameters(new SecureRandom(), parameters);
        var gen = new DHKeyPairGenerator();
        gen.Init(dhParams);
        var keypair = gen.GenerateKeyPair();
        await RequestInitDhAsync((DHPublicKeyParameters)keypair.Public).ConfigureAwait(false);
        int nonKexPacketCount = await DecryptPacketAsync(SSH_MSG_KEXDH_REPLY).ConfigureAwait(false);
        CheckStrictIntegrity(nonKexPacketCount);
        ParseReplyDh(parameters, keypair, kex);
    }
    
    async Task RequestInitDhAsync(DHPublicKeyParameters publicKey)
    {
        var output = InitOutput();
        output.WriteSshInt8(SSH_MSG_KEXDH_INIT);
        output.WriteSshMpint(publicKey.Y);
        await EncryptToOutputQueueAsync(output).ConfigureAwait(false);
        if (upper.VerboseLevel > 1)
            upper.LogVerbose("Sending diffie-hellman kex init");
    }

    /// <summary>
    /// Reads K_S, f and the signature. K is stored mpint-encoded because both H and key derivation
    /// take it in that form.
    /// </summary>
    void ParseReplyDh(DHParameters parameters, AsymmetricCipherKeyPair keypair, Kex kex)
    {
        var p = GetInputPayload();
        int index = 0;
        var HostKeyBlob = p.ReadSshString(ref index);
        var Q_S = p.ReadSshMpint(ref index);
        var SignatureBlob = p.ReadSshString(ref index);
        if (upper.VerboseLevel > 1)
            upper.LogVerbose("Received diffie-hellman kex reply");
        var participantPublicKey = new DHPublicKeyParameters(Q_S, parameters);
        var kexAgreement = new DHBasicAgreement();
        kexAgreement.Init(keypair.Private);
        var K = kexAgreement.CalculateAgreement(participantPublicKey);
        var output = new WorkBuffer(SSH_MSG_CHANNEL_FAILURE);
        output.WriteSshMpint(K);
        kex.K = output.Span.ToArray();
        output.Clear();
        output.WriteSshString(V_C); //V_C, the client's version string (CR and NL excluded)
        output.WriteSshString(V_S); //V_S, the server's version string (CR and NL excluded)
        output.WriteSshString(kex.I_C); //I_C, the payload of the client's SSH_MSG_KEXINIT
        output.WriteSshString(kex.I_S); //I_S, the payload of the server's SSH_MSG_KEXINIT
        output.WriteSshString(HostKeyBlob); //K_S, the host key
        output.WriteSshMpint(((DHPublicKeyParameters)keypair.Public).Y); //e, exchange value sent by the client
        output.WriteSshMpint(Q_S); //f, exchange value sent by the server
        output.Append(kex.K); //K, the shared secret
        kex.H = kex.Hash.Compute(output.Span); // The hash H is computed as the HASH hash of the concatenation of the following:
        kex.SignatureBlob = SignatureBlob.ToArray();
        kex.HostKeyBlob = HostKeyBlob.ToArray();
    }


    /// <summary>
    /// Group exchange: ask for a size range, get p and g, then proceed as fixed-group. The minimum
    /// from settings also shapes the hashed range, which ParseReplyDhge recomputes the same way.
    /// </summary>
    async Task DhgeKexAsync(Kex kex)
    {
        int minDhSize = (int)upper.Value(47, 0);
        await RequestGroupDhgeAsync(minDhSize).ConfigureAwait(false);
        int nonKexPacketCount = await DecryptPacketAsync(SSH_MSG_KEX_DH_GEX_GROUP).ConfigureAwait(false);
        CheckStrictIntegrity(nonKexPacketCount);
        var parameters = KexParseDhgeGroup();
        var dhParams = new DHKeyGenerationParameters(new SecureRandom(), parameters);
        var gen = new DHKeyPairGenerator();
        gen.Init(dhParams);
        var keypair = gen.GenerateKeyPair();
        await RequestInitDhgeAsync((DHPublicKeyParameters)keypair.Public).ConfigureAwait(false);
        nonKexPacketCount = await DecryptPacketAsync(SSH_MSG_KEX_DH_GEX_REPLY).ConfigureAwait(false);
        CheckStrictIntegrity(nonKexPacketCount);
        ParseReplyDhge(parameters, keypair, kex, minDhSize);
    }
    
    async Task RequestGroupDhgeAsync(int minDhSize)
    {
        var output = InitOutput();
        output.WriteSshInt8(SSH_MSG_KEX_DH_GEX_REQUEST);
        // Each bound is the configured minimum when that is larger. Example: 6144 gives min 6144,
        // preferred 6144 and max 8192.
        output.WriteSshInt32(minDhSize > DHGE_MIN_SIZE ? minDhSize : DHGE_MIN_SIZE);
        output.WriteSshInt32(minDhSize > DHGE_PREFERRED_SIZE ? minDhSize : DHGE_PREFERRED_SIZE);
        output.WriteSshInt32(minDhSize > DHGE_MAX_SIZE ? minDhSize : DHGE_MAX_SIZE);
        await EncryptToOutputQueueAsync(output).ConfigureAwait(false);
        if (upper.VerboseLevel > 1)
            upper.LogVerbose("Sending diffie-hellman group exchange request");
    }

    /// <summary>
    /// Returns the server's modulus and generator as DH parameters.
    /// </summary>
    DHParameters KexParseDhgeGroup()
    {
        var payload = GetInputPayload();
        int index = 0;
        var P = payload.ReadSshMpint(ref index);
        var G = payload.ReadSshMpint(ref index);
        if (upper.VerboseLevel > 1)
            upper.LogVerbose($"Received diffie-hellman group of size: {P.BitCount}");
        return new DHParameters(P, G);
    }

    async Task RequestInitDhgeAsync(DHPublicKeyParameters publicKey)
    {
        var output = InitOutput();
        output.WriteSshInt8(SSH_MSG_KEX_DH_GEX_INIT);
        output.WriteSshMpint(publicKey.Y);
        await EncryptToOutputQueueAsync(output).ConfigureAwait(false);
        if (upper.VerboseLevel > 1)
            upper.LogVerbose("Sending diffie-hellman group exchange kex init");
    }

    /// <summary>
    /// Same as ParseReplyDh, except the hash also covers the requested range, p and g.
    /// </summary>
    void ParseReplyDhge(DHParameters parameters, AsymmetricCipherKeyPair keypair, Kex kex, int minDhSize)
    {
        var p = GetInputPayload();
        int index = 0;
        var HostKeyBlob = p.ReadSshString(ref index);
        var Q_S = p.ReadSshMpint(ref index);
        var SignatureBlob = p.ReadSshString(ref index);
        if (upper.VerboseLevel > 1)
            upper.LogVerbose("Received diffie-hellman group exchange kex reply");
        var participantPublicKey = new DHPublicKeyParameters(Q_S, parameters);
        var kexAgreement = new DHBasicAgreement();
        kexAgreement.Init(keypair.Private);
        var K = kexAgreement.CalculateAgreement(participantPublicKey);
        var output = new WorkBuffer(SSH_MSG_CHANNEL_FAILURE);
        output.WriteSshMpint(K);
        kex.K = output.Span.ToArray();
        output.Clear();
        output.WriteSshString(V_C); //V_C, the client's version string (CR and NL excluded)
        output.WriteSshString(V_S); //V_S, the server's version string (CR and NL excluded)
        output.WriteSshString(kex.I_C); //I_C, the payload of the client's SSH_MSG_KEXINIT
        output.WriteSshString(kex.I_S); //I_S, the payload of the server's SSH_MSG_KEXINIT
        output.WriteSshString(HostKeyBlob); //K_S, the host key
        output.WriteSshInt32(minDhSize > DHGE_MIN_SIZE ? minDhSize : DHGE_MIN_SIZE);
        output.WriteSshInt32(minDhSize > DHGE_PREFERRED_SIZE ? minDhSize : DHGE_PREFERRED_SIZE);
        output.WriteSshInt32(minDhSize > DHGE_MAX_SIZE ? minDhSize : DHGE_MAX_SIZE);
        output.WriteSshMpint(parameters.P);
        output.WriteSshMpint(parameters.G);
        output.WriteSshMpint(((DHPublicKeyParameters)keypair.Public).Y); //e, exchange value sent by the client
        output.WriteSshMpint(Q_S); //f, exchange value sent by the server
        output.Append(kex.K); //K, the shared secret
        kex.H = kex.Hash.Compute(output.Span); // The hash H is computed as the HASH hash of the concatenation of the following:
        kex.SignatureBlob = SignatureBlob.ToArray();
        kex.HostKeyBlob = HostKeyBlob.ToArray();
    }

    /// <summary>
    /// ECDH on the given NIST curve: fresh key pair, point sent to the server, reply gives K and H.
    /// </summary>
    async Task EcdhKexAsync(X9ECParameters ecParams, Kex kex)
    {
        var parameters = new ECDomainParameters(ecParams.Curve, ecParams.G, ecParams.N, ecParams.H, ecParams.GetSeed());
        var generationParams = new ECKeyGenerationParameters(parameters, new SecureRandom());

        var gen = new ECKeyPairGenerator();
        gen.Init(generationParams);
        var keypair = gen.GenerateKeyPair();

        await RequestInitEcdhAsync((ECPublicKeyParameters)keypair.Public).ConfigureAwait(false);
        int nonKexPacketCount = await DecryptPacketAsync(SSH_MSG_KEXDH_REPLY).ConfigureAwait(false);
        CheckStrictIntegrity(nonKexPacketCount);
        ParseReplyEcdh(parameters, keypair, kex);
    }

    async Task RequestInitEcdhAsync(ECPublicKeyParameters publicKey)
    {
        var output = InitOutput();
        output.WriteSshInt8(SSH_MSG_KEX_ECDH_INIT);
        output.WriteSshEcpoint(publicKey.Q);
        await EncryptToOutputQueueAsync(output).ConfigureAwait(false);
        if (upper.VerboseLevel > 1)
            upper.LogVerbose("Sending ECDH kex init");
    }

    void ParseReplyEcdh(ECDomainParameters parameters, AsymmetricCipherKeyPair keypair, Kex kex)
    {
        var p = GetInputPayload();
        int index = 0;
        var HostKeyBlob = p.ReadSshString(ref index);
        var Q_S = p.ReadSshEcpoint(parameters.Curve, ref index);
        var SignatureBlob = p.ReadSshString(ref index);
        if (upper.VerboseLevel > 1)
            upper.LogVerbose("Received ECDH kex reply");
        var participantPublicKey = new ECPublicKeyParameters(Q_S, parameters);
        var kexAgreement = new ECDHCBasicAgreement();
        kexAgreement.Init(keypair.Private);
        var K = kexAgreement.CalculateAgreement(participantPublicKey);
        var output = new WorkBuffer(SSH_MSG_CHANNEL_FAILURE);
        output.WriteSshMpint(K);
        kex.K = output.Span.ToArray();
        output.Clear();
        output.WriteSshString(V_C); //V_C, the client's version string (CR and NL excluded)
        output.WriteSshString(V_S); //V_S, the server's version string (CR and NL excluded)
        output.WriteSshString(kex.I_C); //I_C, the payload of the client's SSH_MSG_KEXINIT
        output.WriteSshString(kex.I_S); //I_S, the payload of the server's SSH_MSG_KEXINIT
        output.WriteSshString(HostKeyBlob); //K_S, the host key
        output.WriteSshEcpoint(((ECPublicKeyParameters)keypair.Public).Q); //Q_C, client's ephemeral public key octet string
        output.WriteSshEcpoint(Q_S); //Q_S, server's ephemeral public key octet string
        output.Append(kex.K); //K, the shared secret
        kex.H = kex.Hash.Compute(output.Span); // The hash H is computed as the HASH hash of the concatenation of the following:
        kex.SignatureBlob = SignatureBlob.ToArray();
        kex.HostKeyBlob = HostKeyBlob.ToArray();
    }

    /// <summary>
    /// X25519 exchange: public keys travel as raw encoded strings and the shared secret becomes a
    /// positive integer for K.
    /// </summary>
    async Task Ed25519KexAsync(Kex kex)
    {
        var generationParams = new KeyGenerationParameters(new SecureRandom(), 256);

        var gen = new X25519KeyPairGenerator();
        gen.Init(generationParams);
        var keypair = gen.GenerateKeyPair();

        await RequestInitEd25519Async((X25519PublicKeyParameters)keypair.Public).ConfigureAwait(false);
        int nonKexPacketCount = await DecryptPacketAsync(SSH_MSG_KEXDH_REPLY).ConfigureAwait(false);
        CheckStrictIntegrity(nonKexPacketCount);
        ParseReplyEd25519(keypair, kex);
    }

    async Task RequestInitEd25519Async(X25519PublicKeyParameters publicKey)
    {
        var output = InitOutput();
        output.WriteSshInt8(SSH_MSG_KEX_ECDH_INIT);
        var qC = publicKey.GetEncoded();
        output.WriteSshString(qC);
        await EncryptToOutputQueueAsync(output).ConfigureAwait(false);
        if (upper.VerboseLevel > 1)
            upper.LogVerbose("Sending Ed25519 kex init");
    }

    void ParseReplyEd25519(AsymmetricCipherKeyPair keypair, Kex kex)
    {
        var p = GetInputPayload();
        int index = 0;
        var HostKeyBlob = p.ReadSshString(ref index);
        var Q_C = p.ReadSshString(ref index);
        var SignatureBlob = p.ReadSshString(ref index);
        if (upper.VerboseLevel > 1)
            upper.LogVerbose("Received Ed25519 kex reply");
        // The value read into Q_C is the server's ephemeral key, as the hash order below shows.
        var participantPublicKey = new X25519PublicKeyParameters(Q_C);
        var kexAgreement = new X25519Agreement();
        kexAgreement.Init(keypair.Private);
        var agreement = new byte[kexAgreement.AgreementSize];
        kexAgreement.CalculateAgreement(participantPublicKey, agreement);
        var K = new BigInteger(1, agreement);
        var output = new WorkBuffer(SSH_MSG_CHANNEL_FAILURE);
        output.WriteSshMpint(K);
        kex.K = output.Span.ToArray();
        output.Clear();
        output.WriteSshString(V_C); //V_C, the client's version string (CR and NL excluded)
        output.WriteSshString(V_S); //V_S, the server's version string (CR and NL excluded)
        output.WriteSshString(kex.I_C); //I_C, the payload of the client's SSH_MSG_KEXINIT
        output.WriteSshString(kex.I_S); //I_S, the payload of the server's SSH_MSG_KEXINIT
        output.WriteSshString(HostKeyBlob); //K_S, the host key
        output.WriteSshString(((X25519PublicKeyParameters)keypair.Public).GetEncoded()); //Q_C, client's ephemeral public key octet string
        output.WriteSshString(Q_C); //Q_S, server's ephemeral public key octet string
        output.Append(kex.K); //K, the shared secret
        kex.H = kex.Hash.Compute(output.Span); // The hash H is computed as the HASH hash of the concatenation of the following:
        kex.SignatureBlob = SignatureBlob.ToArray();
        kex.HostKeyBlob = HostKeyBlob.ToArray();
    }

    /// <summary>
    /// Shown when verbose or when the always-display flag is set.
    /// </summary>
    void ParseDebug()
    {
        var p = GetInputPayload();
        int index = 0;
        bool alwaysDisplay = p.ReadSshInt8(ref index) != 0;
        string message = p.ReadSshUtf8String(ref index);
        if (upper.VerboseLevel > 1 | alwaysDisplay)
            upper.LogVerbose($"Received debug message:\r\n{message}");
    }

    /// <summary>
    /// Logs the reason and message, or a text for known codes when there is no message, then
    /// cancels Graceful; the stream is not closed here.
    /// </summary>
    void ParseDisconnect()
    {
        var p = GetInputPayload();
        int index = 0;
        int reason = p.ReadSshInt32(ref index);
        string message = p.ReadSshUtf8String(ref index);
        if (upper.VerboseLevel > 1)
            upper.LogVerbose($"Received disconnection message, code: {reason}");
        if (message.Length > 0 && upper.VerboseLevel > 1)
            upper.LogVerbose($"Reason: {message}");
        switch (reason)
        {
            case SSH_DISCONNECT_HOST_NOT_ALLOWED_TO_CONNECT:
                if (upper.VerboseLevel > 1 && message.Length <= 0)
                    upper.LogVerbose("Host not allowed to connect");
                break;
            case SSH_DISCONNECT_PROTOCOL_ERROR:
                if (upper.VerboseLevel > 1 && message.Length <= 0)
                    upper.LogVerbose("Protocol error");
                break;
            case SSH_DISCONNECT_KEY_EXCHANGE_FAILED:
                if (upper.VerboseLevel > 1 && message.Length <= 0)
                    upper.LogVerbose("Key exchange failed");
                break;
            case SSH_DISCONNECT_HOST_AUTHENTICATION_FAILED:
                if (upper.VerboseLevel > 1 && message.Length <= 0)
                    upper.LogVerbose("Host authentication failed");
                break;
            case SSH_DISCONNECT_MAC_ERROR:
                if (upper.VerboseLevel > 1 && message.Length <= 0)
                    upper.LogVerbose("MAC error");
                break;
            case SSH_DISCONNECT_COMPRESSION_ERROR:
                if (upper.VerboseLevel > 1 && message.Length <= 0)
                    upper.LogVerbose("Compression error");
                break;
            case SSH_DISCONNECT_SERVICE_NOT_AVAILABLE:
                if (upper.VerboseLevel > 1 && message.Length <= 0)
                    upper.LogVerbose("Service not available");
                break;
            case SSH_DISCONNECT_PROTOCOL_VERSION_NOT_SUPPORTED:
                if (upper.VerboseLevel > 1 && message.Length <= 0)
                    upper.LogVerbose("Protocol version not supported");
                break;
            case SSH_DISCONNECT_HOST_KEY_NOT_VERIFIABLE:
                if (upper.VerboseLevel > 1 && message.Length <= 0)
                    upper.LogVerbose("Host key not verifiable");
                break;
            case SSH_DISCONNECT_CONNECTION_LOST:
                if (upper.VerboseLevel > 1 && message.Length <= 0)
                    upper.LogVerbose("Connection lost");
                break;
            case SSH_DISCONNECT_BY_APPLICATION:
                if (upper.VerboseLevel > 1 && message.Length <= 0)
                    upper.LogVerbose("Disconnected by application\r\n");
                break;
            case SSH_DISCONNECT_TOO_MANY_CONNECTIONS:
                if (upper.VerboseLevel > 1 && message.Length <= 0)
                    upper.LogVerbose("Too many connections");
                break;
            case SSH_DISCONNECT_AUTH_CANCELLED_BY_USER:
                if (upper.VerboseLevel > 1 && message.Length <= 0)
                    upper.LogVerbose("Cancelled by user");
                break;
            case SSH_DISCONNECT_NO_MORE_AUTH_METHODS_AVAILABLE:
                if (upper.VerboseLevel > 1 && message.Length <= 0)
                    upper.LogVerbose("No more authentication methods available");
                break;
            case SSH_DISCONNECT_ILLEGAL_USER_NAME:
                if (upper.VerboseLevel > 1 && message.Length <= 0)
                    upper.LogVerbose("Illegal user name");
                break;
            default:
                if (upper.VerboseLevel > 1 && message.Length <= 0)
                    upper.LogVerbose("Unknown disconnection reason");
                break;
        }
        upper.Graceful.Cancel();
    }

    /// <summary>
    /// Only server-sig-algs is used: it records whether rsa-sha2-256 or rsa-sha2-512 is accepted
    /// for RSA userauth. When both appear, the later one in the list wins.
    /// </summary>
    void ParseExtensionInfo()
    {
        var p = GetInputPayload();
        int index = 0;
        int extensionCount = p.ReadSshInt32(ref index);
        if (upper.VerboseLevel > 1)
            upper.LogVerbose("Received extension info message");
        for (int i = 0; i < extensionCount; i++)
        {
            string extensionName = p.ReadSshUtf8String(ref index);
            string extensionValue = p.ReadSshUtf8String(ref index);
            if(string.CompareOrdinal(extensionName, "server-sig-algs") == 0)
            {
                if (upper.VerboseLevel > 1)
                    upper.LogVerbose("Server accepts public key types: " + extensionValue);
                var algos = extensionValue.Split(',');
                foreach (string algo in algos)
                {
                    if (string.CompareOrdinal(algo, k_rsa_sha2_256) == 0)
                    {
                        rsaPublicAlgo = k_rsa_sha2_256;
                    }
                    else if (string.CompareOrdinal(algo, k_rsa_sha2_512) == 0)
                    {
                        rsaPublicAlgo = k_rsa_sha2_512;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Declines every global request that wants a reply.
    /// </summary>
    async Task ParseGlobalRequestAsync()
    {
        var p = GetInputPayload();
        int index = 0;
        string requestName = p.ReadSshUtf8String(ref index);
        bool needsReply = p.ReadSshInt8(ref index) != 0;
        if (upper.VerboseLevel > 1)
            upper.LogVerbose($"Received global request: {requestName}, {(needsReply ? "needs reply" : "no need to reply")}");
        if (needsReply)
        {
            var output = InitOutput();
            output.WriteSshInt8(SSH_MSG_REQUEST_FAILURE);
            await EncryptAsync(output).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Builds a hint for a failed negotiation: the algorithm to enable from the complete supported
    /// list, or a '!' line when even that shares nothing with the peer. peerAlgos2 covers the other
    /// direction.
    /// </summary>
    string? MakeMismatchMessage(string type, string localAlgos, string peerAlgos, string? peerAlgos2)
    {
        if (peerAlgos2 == null || peerAlgos == peerAlgos2)
        {
            string? algo = SelectAlgo(localAlgos, peerAlgos, isServer);
            return algo == null ? $"\n! no supported {type} for: {peerAlgos}" : $"\n  enable {type}: {algo}";
        }
        else
        {
            string? algo1 = SelectAlgo(localAlgos, peerAlgos, isServer);
            string? algo2 = SelectAlgo(localAlgos, peerAlgos2, isServer);
            if (algo1 == null || algo2 == null)
                return $"\n! no supported {type} for: {peerAlgos} or {peerAlgos2}";
            else if (algo1 == algo2)
                return $"\n  enable {type}: {algo1}";
            else
                return $"\n  enable {type}: {algo1} and {algo2}";
        }
    }

    /// <summary>
    /// Reads the server's lists; for cipher, MAC and compression the client-to-server list comes
    /// first, so it is negotiated as 'Out'. Every mismatch is collected into one error, the payload
    /// is kept as I_S and strict kex is read only on the first exchange.
    /// </summary>
    void ParseKexInit(Kex kex)
    {
        var p = GetInputPayload();
        // Skips the 16-byte random cookie; SSH_VSWTCH has the value 16, the same count
        // RequestKexInitAsync fills.
        int index = SSH_VSWTCH; // skip cookie
        var peerKexList = p.ReadSshUtf8String(ref index);
        var peerHostKeyList = p.ReadSshUtf8String(ref index);
        var peerCipherListOut = p.ReadSshUtf8String(ref index);
        var peerCipherListIn = p.ReadSshUtf8String(ref index);
        var peerMacListOut = p.ReadSshUtf8String(ref index);
        var peerMacListIn = p.ReadSshUtf8String(ref index);
        var peerCompressionListOut = p.ReadSshUtf8String(ref index);
        var peerCompressionListIn = p.ReadSshUtf8String(ref index);
        var erros = new StringBuilder();
        kex.selectedKex = SelectAlgo(kexList, peerKexList, isServer);
        if (kex.selectedKex == null)
        {
            erros.Append(MakeMismatchMessage("kex", SshAlgorithms.MakeCompleteKexList(), peerKexList, null));
        }
        if (isInitialKex)
        {
            isStrictKex = IsStrict(peerKexList);
        }
        kex.selectedHostKeyAlgo = SelectAlgo(hostKeyList, peerHostKeyList, isServer);
        if (kex.selectedHostKeyAlgo == null)
        {
            erros.Append(MakeMismatchMessage("host key", SshAlgorithms.MakeCompleteHostKeyList(), peerHostKeyList, null));
        }

        kex.selectedCipherOut = SelectAlgo(cipherList, peerCipherListOut, isServer);
        kex.selectedCipherIn = SelectAlgo(cipherList, peerCipherListIn, isServer);
        if (kex.selectedCipherOut == null || kex.selectedCipherIn == null)
        {
            erros.Append(MakeMismatchMessage("cipher", SshAlgorithms.MakeCompleteCipherList(), peerCipherListOut, peerCipherListIn));
        }
        kex.selectedMacOut = SelectAlgo(macList, peerMacListOut, isServer);
        kex.selectedMacIn = SelectAlgo(macList, peerMacListIn, isServer);
        if (kex.selectedMacOut == null || kex.selectedMacIn == null)
        {
            erros.Append(MakeMismatchMessage("mac", SshAlgorithms.MakeCompleteMacList(), peerMacListOut, peerMacListIn));
        }
        kex.selectedCompressionOut = SelectAlgo(compressionList, peerCompressionListOut, isServer);
        kex.selectedCompressionIn = SelectAlgo(compressionList, peerCompressionListIn, isServer);
        if (kex.selectedCompressionOut == null || kex.selectedCompressionIn == null)
        {
            erros.Append(MakeMismatchMessage("compression", compressionList, peerCompressionListOut, peerCompressionListIn));
        }
        if (erros.Length > 0)
        { 
            upper.LogMessage("SSH algo negociation failed:" + erros);
            throw new FailException(CompletionCode.FAIL_KEX, "SSH algo negociation failed:" + erros);
        }
        // I_S must start at the type byte; p.Length + 1 adds that byte back.
        kex.I_S = input.AsSpan(5, p.Length + 1).ToArray(); // store the full input payload for kex
        if (upper.VerboseLevel > 1)
        {
            string encryptionMac = Cipher.IsAuthenticated(kex.selectedCipherOut) ? "implicit by cipher" : kex.selectedMacOut!;
            string decryptionMac = Cipher.IsAuthenticated(kex.selectedCipherIn) ? "implicit by cipher" : kex.selectedMacIn!;

            upper.LogVerbose($"Selected algorithms: {kex.selectedKex}{(isStrictKex ? "(strict)" : string.Empty)}, {kex.selectedHostKeyAlgo}, " +
                $"{kex.selectedCipherOut}, {kex.selectedCipherIn}, " +
                $"{encryptionMac}, {decryptionMac}, " +
                $"{kex.selectedCompressionOut}, {kex.selectedCompressionIn}");
        }
    }

    /// <summary>
    /// Handles server-opened channels: x11 carries the originator, forwarded-tcpip the connected
    /// address then the originator, and agent nothing more. Unknown types get OPEN_FAILURE; known
    /// ones get a ForwardChannel with the peer's values and are queued without an answer.
    /// </summary>
    public async Task ParseOpenChannelAsync()
    {
        var p = GetInputPayload();
        int index = 0;
        string channelType = p.ReadSshUtf8String(ref index);
        int remoteId = p.ReadSshInt32(ref index);
        uint remoteWindow = (uint)p.ReadSshInt32(ref index);
        int remoteMaxPacket = p.ReadSshInt32(ref index);
        if (remoteMaxPacket < 0)
            throw new FailException(CompletionCode.FAIL_REACHED_LIMIT, $"remote max packet size too big: {(uint)remoteMaxPacket}");
        ChannelType type;
        string originatorAddress = string.Empty;
        int originatorPort = 0;
        string connectedAddress = string.Empty;
        int connectedPort = 0;
        if (string.CompareOrdinal(channelType, k_x11) == 0)
        {
            type = ChannelType.X11_FORWARDING;
            originatorAddress = p.ReadSshUtf8String(ref index);
            originatorPort = p.ReadSshInt32(ref index);
        }
        else if (string.CompareOrdinal(channelType, k_forwarded_tcpip) == 0)
        {
            type = ChannelType.REVERSE_FORWARDING;
            connectedAddress = p.ReadSshUtf8String(ref index);
            connectedPort = p.ReadSshInt32(ref index);
            originatorAddress = p.ReadSshUtf8String(ref index);
            originatorPort = p.ReadSshInt32(ref index);
        }
        else if (string.CompareOrdinal(channelType, k_auth_agent_openssh_com) == 0)
        {
            type = ChannelType.AGENT_FORWARDING;
        }
        else
        {
            if (upper.VerboseLevel > 1)
                upper.LogVerbose($"Received channel open request with unknown type: {channelType}");
            await RespondOpenFailureAsync(remoteId, SSH_OPEN_UNKNOWN_CHANNEL_TYPE).ConfigureAwait(false);
            return;
        }
        if (upper.VerboseLevel > 1)
        {
            string typeStr = type switch
            {
                ChannelType.REVERSE_FORWARDING => "reverse",
                ChannelType.AGENT_FORWARDING => "agent",
                _ => "X11"
            };
            upper.LogVerbose($"Received channel open request: {typeStr}");
        }
        var forwardChannel = NewForwardChannel();
        forwardChannel.remoteId = remoteId;
        forwardChannel.remoteWindow = remoteWindow;
        forwardChannel.remoteMaxPacket = remoteMaxPacket;
        forwardChannel.originatorAddress = originatorAddress;
        forwardChannel.originatorPort = originatorPort;
        forwardChannel.connectedAddress = connectedAddress;
        forwardChannel.connectedPort = connectedPort;
        switch (type)
        {
            case ChannelType.REVERSE_FORWARDING:
                NewRemoteTunnel.Enqueue(forwardChannel);
                break;
            case ChannelType.X11_FORWARDING:
                NewX11Tunnel.Enqueue(forwardChannel);
                break;
            case ChannelType.AGENT_FORWARDING:
                NewAgentTunnel.Enqueue(forwardChannel);
                break;
        }
    }

    /// <summary>
    /// The accepted service must be ssh-userauth; anything else is a protocol error.
    /// </summary>
    public void ParseServiceAccept()
    {
        var p = GetInputPayload();
        int index = 0;
        string serviceName = p.ReadSshUtf8String(ref index);
        if (upper.VerboseLevel > 1)
            upper.LogVerbose("Received service accepted message");
        if (string.CompareOrdinal(serviceName, k_ssh_userauth) != 0)
        {
            if (upper.VerboseLevel > 1)
                upper.LogVerbose($"Unexpected accepted service: {serviceName}");
            throw new FailException(CompletionCode.FAIL_PROTOCOL_ERROR);
        }
    }

    /// <summary>
    /// Logs how many packets ago the rejected one was sent: our sequence counter minus the reported
    /// number, in unsigned math so wraparound still subtracts right. A payload shorter than 4 bytes
    /// is a protocol error.
    /// </summary>
    void ParseUnimplemented()
    {
        var p = GetInputPayload();
        if (p.Length < 4)
        {
            upper.LogMessage($"Invalid unimplemented message");
            throw new FailException(CompletionCode.FAIL_PROTOCOL_ERROR);
        }
        if (upper.VerboseLevel > 1)
        {
            var packetSequence = (uint)p.Unpack32(0);
            uint count = sequenceOut - packetSequence;
            upper.LogVerbose($"Received unimplemented message for {count} packets ago");
        }
    }

    void ParseUserauthBanner()
    {
        var p = GetInputPayload();
        int index = 0;
        string banner = p.ReadSshUtf8String(ref index);
        var bannerLanguageTag = p.ReadSshString(ref index); // language tag to ignore
        banner = banner.FilterControlChars();
        if (upper.VerboseLevel > 1)
            upper.LogVerbose($"Received userauth banner: {banner}");
        upper.Banner(banner, host);
    }

    /// <summary>
    /// Replaces the flags with PARTIAL, if set, plus one bit per known method in the server's list;
    /// unknown names are ignored. A failure listing only 'publickey,password' therefore rules out
    /// interactive and GSSAPI for the next round.
    /// </summary>
    void ParseUserauthFailure(Auth auth)
    {
        var p = GetInputPayload();
        int index = 0;
        string name = p.ReadSshUtf8String(ref index);
        bool partial = p.ReadSshInt8(ref index) != 0;
        if (upper.VerboseLevel > 1)
            upper.LogVerbose($"Received userauth failure: {name}{(partial ? ";partial" : "")}");
        Userauth flags = Userauth.PENDING;
        if (partial)
            flags = Userauth.PARTIAL;
        index = 0;
        var methodNames = name.Split(',');
        foreach (string method in methodNames)
        {
            switch (method)
            {
                case k_password:
                    flags |= Userauth.PASSWORD;
                    break;
                case k_publickey:
                    flags |= Userauth.KEY;
                    break;
                case k_keyboard_interactive:
                    flags |= Userauth.INTERACTIVE;
                    break;
                case k_gssapi_with_mic:
                    flags |= Userauth.GSSAPI;
                    break;
            }
        }
        auth.userauthFlags = flags;
    }

    /// <summary>
    /// Hands the server's mechanism reply to the provider.
    /// </summary>
    void ParseUserauthGssapiResponse(Auth auth, Gssapi gssapi)
    {
        var p = GetInputPayload();
        int index = 0;
        var reply = p.ReadSshString(ref index);
        if (upper.VerboseLevel > 1)
            upper.LogVerbose("Received userauth gssapi response");
        gssapi.ProcessResponse(reply);
    }

    /// <summary>
    /// Feeds the server token to the provider; false when it has nothing more to send.
    /// </summary>
    bool ParseUserauthGssapiToken(Gssapi gssapi)
    {
        var p = GetInputPayload();
        int index = 0;
        var token = p.ReadSshString(ref index);
        if (upper.VerboseLevel > 1)
            upper.LogVerbose("Received userauth gssapi token");
        gssapi.ProcessToken(token);
        return gssapi.Token.Length != 0;
    }

    /// <summary>
    /// Reads name, instruction and up to 10 prompts with their echo flags, stripping control
    /// characters; more prompts is fatal. The language field is read only to advance past it.
    /// </summary>
    void ParseUserauthInfoRequest(Auth auth, out SshInteractive interactive)
    {
        var p = GetInputPayload();
        int index = 0;
        var name = p.ReadSshUtf8String(ref index);
        var instruction = p.ReadSshUtf8String(ref index);
        var language = p.ReadSshUtf8String(ref index);
        int promptCount = p.ReadSshInt32(ref index);
        if (promptCount > 10)
        {
            upper.LogMessage($"Received userauth info request with too many prompts: {promptCount}");
            throw new FailException(CompletionCode.FAIL_REACHED_LIMIT);
        }
        interactive = new SshInteractive();
        interactive.name = name.FilterControlChars();
        interactive.instruction = instruction.FilterControlChars();
        for (int i = 0; i < promptCount; i++)
        {
            var prompt = p.ReadSshUtf8String(ref index);
            bool echo = p.ReadSshInt8(ref index) != 0;
            interactive.prompts.Add(new(prompt.FilterControlChars(), echo));
        }
        if (upper.VerboseLevel > 1)
        {
            var verbose = new StringBuilder();
            _ = verbose.Append("Received userauth info request:");
            if (interactive.name.Length > 0)
                _ = verbose.Append($"\r\n[Name->{interactive.name}]");
            if (interactive.instruction.Length > 0)
                _ = verbose.Append($"\r\n[Instruction->{interactive.instruction}]");
            for (int i = 0; i < interactive.prompts.Count; i++)
            {
                _ = verbose.Append($"\r\n[Prompt->{interactive.prompts[i].Item1}]");
            }
            upper.LogVerbose(verbose.ToString());
        }
        auth.userauthFlags = Userauth.PROMPT;
    }

    void ParseUserauthSuccess()
    {
        if (upper.VerboseLevel > 1)
            upper.LogVerbose("Received userauth success");
        if (GetInputPayload().Length > 0)
        {
            upper.LogMessage("Protocol error: invalid payload");
            throw new FailException(CompletionCode.FAIL_PROTOCOL_ERROR);
        }
        if (isCompressionIn && isCompressionDelayedIn)
        {
            compressionIn = new Decompressor();
            isCompressionDelayedIn = false;
        }
        if (isCompressionOut && isCompressionDelayedOut)
        {
            compressionOut = new Compressor();
            isCompressionDelayedOut = false;
        }
    }

    /// <summary>
    /// Reason code, message and an empty language tag; sent through EncryptAsync like ordinary
    /// traffic.
    /// </summary>
    public async Task RequestDisconnectAsync(int reasonCode, string message)
    {
        var output = InitOutput();
        output.WriteSshInt8(SSH_MSG_DISCONNECT);
        output.WriteSshInt32(reasonCode);
        output.WriteSshString(message);
        output.WriteSshString(); // language tag
        await EncryptAsync(output).ConfigureAwait(false);
        if (upper.VerboseLevel > 1)
            upper.LogVerbose("Sending disconnect request");
    }

    /// <summary>
    /// The MIC covers session id, USERAUTH_REQUEST, user, service and method name in that order.
    /// </summary>
    async Task RequestGssapiMicAsync(Auth auth, Gssapi gssapi)
    {
        var mic = new WorkBuffer(SSH_MSG_CHANNEL_FAILURE);
        mic.WriteSshString(sessionId);
        mic.WriteSshInt8(SSH_MSG_USERAUTH_REQUEST);
        mic.WriteSshString(auth.user);
        mic.WriteSshString(k_ssh_connection);
        mic.WriteSshString(k_gssapi_with_mic);
        var micToken = gssapi.GetMic(mic.Span);
        var output = InitOutput();
        output.WriteSshInt8(SSH_MSG_USERAUTH_GSSAPI_MIC);
        output.WriteSshString(micToken);
        await EncryptAsync(output).ConfigureAwait(false);
        if (upper.VerboseLevel > 1)
            upper.LogVerbose("Sending gssapi mic");
    }
    
    /// <summary>
    /// Sends the provider's current token; ParseUserauthGssapiToken refreshes it from the server's
    /// reply.
    /// </summary>
    async Task RequestGssapiTokenAsync(Gssapi gssapi)
    {
        var output = InitOutput();
        output.WriteSshInt8(SSH_MSG_USERAUTH_GSSAPI_TOKEN);
        output.WriteSshString(gssapi.Token);
        await EncryptAsync(output).ConfigureAwait(false);
        if (upper.VerboseLevel > 1)
            upper.LogVerbose("Sending gssapi token");
    }
    
    /// <summary>
    /// Sends our KEXINIT with 16 random cookie bytes and the same list for both directions, and
    /// keeps the payload from the type byte on as I_C for the exchange hash.
    /// </summary>
    async Task RequestKexInitAsync(Kex kex,
        string? kexList, string? hostKeyList, string? encryptionList, string? macList, string? compressionList)
    {
        var output = InitOutput();
        output.WriteSshInt8(SSH_MSG_KEXINIT);
        RandomNumberGenerator.Fill(output.AllocSpan(output.Size, SSH_VSWTCH));
        output.WriteSshString(kexList ?? string.Empty);
        output.WriteSshString(hostKeyList ?? string.Empty);
        output.WriteSshString(encryptionList ?? string.Empty);
        output.WriteSshString(encryptionList ?? string.Empty);
        output.WriteSshString(macList ?? string.Empty);
        output.WriteSshString(macList ?? string.Empty);
        output.WriteSshString(compressionList ?? string.Empty);
        output.WriteSshString(compressionList ?? string.Empty);
        output.WriteSshString(); //Language list omitted
        output.WriteSshString(); //Language list omitted
        output.WriteSshInt8(0); //Kex don't follow
        output.WriteSshInt32(0); //Reserved
        // Copied before sealing, since EncryptToOutputQueueAsync returns the buffer to the pool.
        kex.I_C = output.Span.Slice(5).ToArray();

        await EncryptToOutputQueueAsync(output).ConfigureAwait(false);
        if (upper.VerboseLevel > 1)
            upper.LogVerbose("Sending kex init");
    }

    /// <summary>
    /// The process loop posts the reply to globalRequestSuccess; the request always asks for one.
    /// </summary>
    public async Task RequestRemoteForwardingAsync(bool isCancel, string address, int port)
    {
        var output = InitOutput();
        output.WriteSshInt8(SSH_MSG_GLOBAL_REQUEST);
        output.WriteSshString(isCancel ? k_cancel_tcpip_forward : k_tcpip_forward);
        output.WriteSshInt8(1); //Need Response is always true since we need the allocated port.
        output.WriteSshString(address);
        output.WriteSshInt32(port);
        await EncryptAsync(output).ConfigureAwait(false);
        if (upper.VerboseLevel > 1)
            upper.LogVerbose($"Sending reverse port forward {(isCancel ? "cancel" : string.Empty)} request : {address}:{port}");
    }

    /// <summary>
    /// Must be answered by SERVICE_ACCEPT, which AuthenticateUserAsync waits for.
    /// </summary>
    public async Task RequestUserauthAsync()
    {
        var request = InitOutput();
        request.WriteSshInt8(SSH_MSG_SERVICE_REQUEST);
        request.WriteSshString(k_ssh_userauth);
        await EncryptAsync(request).ConfigureAwait(false);
        if (upper.VerboseLevel > 1)
            upper.LogVerbose("Sending userauth service request");
    }

    /// <summary>
    /// Lists each mechanism OID in DER encoding after the count.
    /// </summary>
    public async Task RequestUserauthGssapiAsync(string user, Gssapi gssapi)
    {
        var request = InitOutput();
        request.WriteSshInt8(SSH_MSG_USERAUTH_REQUEST);
        request.WriteSshString(user);
        request.WriteSshString(k_ssh_connection);
        request.WriteSshString(k_gssapi_with_mic);
        var oids = gssapi.Oids;
        request.WriteSshInt32(oids.Count);
        foreach (var oid in oids)
        {
            var oidToken = new DerObjectIdentifier(oid);
            request.WriteSshString(oidToken.GetEncoded());
        }
        await EncryptAsync(request).ConfigureAwait(false);
        if (upper.VerboseLevel > 1)
            upper.LogVerbose($"Sending userauth GSSAPI: {oids.Count} mechanisms");
    }

    /// <summary>
    /// Empty language and submethods when none are given.
    /// </summary>
    public async Task RequestUserauthInteractiveAsync(string user, string? submethods)
    {
        var request = InitOutput();
        request.WriteSshInt8(SSH_MSG_USERAUTH_REQUEST);
        request.WriteSshString(user);
        request.WriteSshString(k_ssh_connection);
        request.WriteSshString(k_keyboard_interactive);
        request.WriteSshString(); // language tag
        request.WriteSshString(submethods ?? string.Empty);
        await EncryptAsync(request).ConfigureAwait(false);
        if (upper.VerboseLevel > 1)
            upper.LogVerbose("Sending userauth interactive request");
    }

    /// <summary>
    /// Public-key request, first as a query and then signed. RSA keys switch to rsa-sha2 when the
    /// server listed it. For the signed form, the signed data is the session id as a string
    /// followed by this request from the type byte on, and SignAsync appends the signature to the
    /// request.
    /// </summary>
    public async Task RequestUserauthKeyAsync(string user, PublicKey key, bool isSignature)
    {
        if (key.Type == SshKeyType.RSA && rsaPublicAlgo != null)
        {
            if (rsaPublicAlgo == k_rsa_sha2_256)
                key.MakeSha256();
            else
                key.MakeSha512();
        }
        // Certificates use the algorithm signature name and plain keys their signature name.
        string keyName = key.IsCert ? key.AlgoSignatureName : key.SignatureName;
        var request = InitOutput();
        request.WriteSshInt8(SSH_MSG_USERAUTH_REQUEST);
        request.WriteSshString(user);
        request.WriteSshString(k_ssh_connection);
        request.WriteSshString(k_publickey);
        request.WriteSshInt8(isSignature.ToByte());
        request.WriteSshString(keyName);
        key.AppendPublicBlob(request);
        if (isSignature)
        {
            var sign = new WorkBuffer(SSH_MSG_CHANNEL_FAILURE);
            sign.WriteSshString(sessionId);
            sign.Append(request.AsSpan(5));
            await key.SignAsync(request, sign.Memory, upper).ConfigureAwait(false);
        }
        await EncryptAsync(request).ConfigureAwait(false);
        if (upper.VerboseLevel > 1)
        {
            if (isSignature)
            {
                var keyInfo = key.SignatureName;
                if (keyName != key.SignatureName)
                    keyInfo += "(" + keyName + ")";
                upper.LogVerbose($"Sending userauth public key signature: {keyInfo}");
            }
            else
            {
                upper.LogVerbose($"Validating public key: {keyName}");
            }
        }
    }

    /// <summary>
    /// Records 'none' as the current request; the reply tells which methods the server accepts.
    /// </summary>
    async Task RequestUserauthNoneAsync(Auth auth)
    {
        var request = InitOutput();
        request.WriteSshInt8(SSH_MSG_USERAUTH_REQUEST);
        request.WriteSshString(auth.user);
        request.WriteSshString(k_ssh_connection);
        request.WriteSshString(k_none);
        await EncryptAsync(request).ConfigureAwait(false);
        if (upper.VerboseLevel > 1)
            upper.LogVerbose("Sending userauth init request");
        auth.currentRequest = k_none;
    }

    /// <summary>
    /// The 0 byte marks this as a login, not a password change.
    /// </summary>
    async Task RequestUserauthPasswordAsync(Auth auth, string? password)
    {
        var request = InitOutput();
        request.WriteSshInt8(SSH_MSG_USERAUTH_REQUEST);
        request.WriteSshString(auth.user);
        request.WriteSshString(k_ssh_connection);
        request.WriteSshString(k_password);
        request.WriteSshInt8(0); // no new password given
        request.WriteSshString(password ?? string.Empty);
        await EncryptAsync(request).ConfigureAwait(false);
        if (upper.VerboseLevel > 1)
            upper.LogVerbose("Sending userauth password request" + ((password == null || password.Length == 0) ? " -" : ""));
        auth.currentRequest = k_password;
    }

    /// <summary>
    /// Confirms a server-opened channel with the local id, window and max packet.
    /// </summary>
    public async Task RespondOpenConfirmationAsync(Channel channel)
    {
        var output = InitOutput();
        output.WriteSshInt8(SSH_MSG_CHANNEL_OPEN_CONFIRMATION);
        output.WriteSshInt32(channel.remoteId);
        output.WriteSshInt32(channel.localId);
        output.WriteSshInt32(channel.localWindow);
        output.WriteSshInt32(channel.localMaxPacket);
        await EncryptAsync(output).ConfigureAwait(false);
        if (upper.VerboseLevel > 1)
            upper.LogVerbose($"Sending channel open confirmation: {channel.localId}|{channel.remoteId}");
    }

    /// <summary>
    /// Empty description and language tag.
    /// </summary>
    public async Task RespondOpenFailureAsync(int remoteId, int reasonCode)
    {
        var output = InitOutput();
        output.WriteSshInt8(SSH_MSG_CHANNEL_OPEN_FAILURE);
        output.WriteSshInt32(remoteId);
        output.WriteSshInt32(reasonCode);
        output.WriteSshString(); //Discription
        output.WriteSshString(); //Language tag
        await EncryptAsync(output).ConfigureAwait(false);
        if (upper.VerboseLevel > 1)
            upper.LogVerbose($"Sending channel open FAILURE: -|{remoteId} reason = {reasonCode}");
    }

    /// <summary>
    /// One string per collected answer, plain or SecretString; the log shows '*' for each non-empty
    /// answer and '-' for each empty one.
    /// </summary>
    public async Task RespondUserauthInteractiveAsync(SshInteractive interactive)
    {
        var output = InitOutput();
        output.WriteSshInt8(SSH_MSG_USERAUTH_INFO_RESPONSE);
        output.WriteSshInt32(interactive.responses.Count);
        var verboseInfo = new StringBuilder();
        foreach (var response in interactive.responses)
        {
            if (response is string r)
            {
                output.WriteSshString(r);
                verboseInfo.Append((r.Length > 0) ? "*" : "-");
            }
            else if (response is SecretString ss)
            {
                output.WriteSshString(ss.ToString());
                verboseInfo.Append((ss.Length > 0) ? "*" : "-");
            }
        }
        await EncryptAsync(output).ConfigureAwait(false);
        interactive.Reset();
        if (upper.VerboseLevel > 1)
            upper.LogVerbose($"Sending userauth interactive response: {verboseInfo}");
    }

    /// <summary>
    /// IGNORE message that PingLoopAsync sends to keep an idle connection alive.
    /// </summary>
    public async Task SendNopAsync()
    {
        var nop = InitOutput();
        nop.WriteSshInt8(SSH_MSG_IGNORE);
        await EncryptAsync(nop).ConfigureAwait(false);
        if (upper.VerboseLevel > 2)
            upper.LogVerbose("Sending nop");
    }
}
