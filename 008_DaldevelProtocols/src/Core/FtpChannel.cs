/*
 * Runs one FTP control connection for a client, plus the data connections it opens, to log in,
 * list, download, upload, delete, move, rename and create directories. Each command goes out
 * through SendRequestAsync, and each reply comes back through ReceiveReplyAsync. ReceiveReplyAsync
 * leaves the reply's code in shared fields, which the caller must read before it reads another
 * reply; FailCodeFromReply turns the latest reply into a CompletionCode. Transfers first expand
 * remote directories and sizes, then open a data port (passive EPSV/PASV or active EPRT/PORT)
 * before RETR, STOR or LIST, and read the closing reply after the data connection ends. Downloads
 * and uploads return when paused and restart with REST once the pause ends. Server capabilities
 * found here (UTF8, SIZE, EPSV/EPRT fallback, data and control protection) are written back to the
 * owner, so later calls reuse them.
 */
using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Threading;
using System.Net.Sockets;
using System.Net;

namespace Daldevel.Protocols.Core;

/// <summary>
/// Keeps per-channel reply state and transfer bookkeeping; a channel with index 0 asking for a
/// control connection is the one that creates the SSH proxy every other channel reuses.
/// </summary>
internal class FtpChannel
{
    // Reply from server has three-digits format
    // First digit encodes reply status as below
    public enum ReplyStatus : int
    {
        /// <summary>
        /// Each value is the character code of the digit, not the digit itself, so SearchReplyEnd
        /// can cast the first reply byte straight to ReplyStatus; a value of 0 means no reply has
        /// been parsed yet.
        /// </summary>
        PARTIAL     = '1', // Partial operation, retry needed
        COMPLETED   = '2', // Completed operation
        CONTINUE    = '3', // Completed partially, waiting for last part / rename op to complete
        TEMP_ERROR  = '4', // Temporary error (due to server load, overall condition, lost connection
                           // with user, retryable), indicates that the user should try later
        ERROR       = '5', // Permanent dany
    }

    /// <summary>
    /// Minimum number of milliseconds between two non-final progress reports in SignalProgress,
    /// compared against Environment.TickCount differences.
    /// </summary>
    private const int PROGRESS_INTERVAL = 250;
    /// <summary>
    /// Milliseconds ConnectDataPort waits for the server to connect to the active-mode listener
    /// before giving up.
    /// </summary>
    private const int FTP_TIMEOUT_INTERVAL = 5000;

#pragma warning disable RCS1169
    /// <summary>
    /// Holds bytes read from the control connection; a single read may deliver more than one reply,
    /// so ReceiveReplyAsync removes only the reply it returns and keeps the rest for the next call.
    /// </summary>
    private readonly WorkBuffer replyBuffer = new(100);
#pragma warning restore RCS1169
    /// <summary>
    /// Prefixed to logged commands and replies; with the value 0, GetConnection treats the channel
    /// as the main one for the SSH proxy.
    /// </summary>
    private readonly int channelIndex;
    /// <summary>
    /// Target of the current item, set by MakeDestinationPath or MemPutAsync; conflict checks, MKD,
    /// RNTO, STOR and the upload restart size probe all read it, so it must be set before them.
    /// </summary>
    private string destinationPath = string.Empty;
    /// <summary>
    /// Records the last TYPE sent, so ConnectAsync resends TYPE only when the wanted mode differs
    /// or after a fresh log-in.
    /// </summary>
    private bool isAscii;
    private int lastActivity;
    /// <summary>
    /// Tick count of the last progress report; each transfer method resets it at its start so the
    /// first chunk is throttled from that moment.
    /// </summary>
    private int lastTransferProgress;
    private readonly Ftp owner;
    /// <summary>
    /// Full three-digit code of the last reply; ReceiveReplyAsync sets it to 0 before parsing.
    /// </summary>
    private int replyCode;
    /// <summary>
    /// Status taken from the first digit of the last reply; callers branch on it right after each
    /// ReceiveReplyAsync.
    /// </summary>
    private ReplyStatus replyDigit;
    /// <summary>
    /// Byte count of the complete last reply, including the CRLF of its final line; 0 while no full
    /// reply is buffered.
    /// </summary>
    private int replyLength;
    private readonly Upper upper;

    /// <summary>
    /// Token used for connecting and for data stream reads and writes; ConnectDataPort uses
    /// upper.Cancel.Token instead.
    /// </summary>
    public CancellationToken CancellationToken { get; set; }
    public bool Used { get; set; }

    public FtpChannel(Ftp owner, int index, Upper upper)
    {
        this.channelIndex = index;
        this.owner = owner;
        this.upper = upper;
    }

    /// <summary>
    /// Moves item.progress to restartIndex and shifts transfer.progress by the same amount, so the
    /// totals match what the server holds. Example: item.progress 3000, restartIndex 2800 gives a
    /// sub of 200, so both counters drop by 200.
    /// </summary>
    private void AdjustProgress(TransferResumable transfer, Transfer.Item item, long restartIndex)
    {
        if (restartIndex > item.progress) {
            var add = restartIndex - item.progress;
            transfer.progress += add;
            item.progress += add;
        }
        else if (restartIndex < item.progress) {
            var sub = item.progress - restartIndex;
            transfer.progress -= sub;
            item.progress -= sub;
        }
    }

    /// <summary>
    /// Drives log-in as a reply-driven loop: each reply decides the next command, until 230 returns
    /// or an unexpected code throws FTP_FAIL_LOGGIN_DENIED after logging the reply text.
    /// </summary>
    public async Task AuthenticateAsync(Connection connection)
    {
        string? reply;

        for (;;) {
            reply = await ReceiveReplyAsync(connection);

            if (replyCode == 230) {
                return;
            }

            // A 1xx reply is preliminary, so the loop only reads the next reply without sending
            // anything.
            if (replyDigit == ReplyStatus.PARTIAL) {
                continue;
            }

            // The 220 greeting starts the log-in. With explicit TLS, AUTH TLS and the handshake
            // happen here, before USER, so the user name and password go over the encrypted
            // stream.
            if (replyCode == 220) {
                if (this.owner.isExplicitSsl) {
                    await SendRequestAsync("AUTH", "TLS", connection);
                    reply = await ReceiveReplyAsync(connection);
                    // Only a 2xx answer to AUTH TLS leads to the handshake that GetConnection
                    // delayed; any other answer ends the log-in with the code mapped from that
                    // reply.
                    if (replyDigit == ReplyStatus.COMPLETED) {
                        if (this.upper.VerboseLevel > 0) {
                            this.upper.LogVerbose("Negotiating TLS");
                        }
                        await NegotiateSslAsync(connection);
                        if (this.upper.VerboseLevel > 0) {
                            this.upper.LogVerbose("TLS negotiation complete");
                        }
                    }
                    else {
                        this.upper.LogMessage("AUTH command failed");
                        throw new FailException(this.FailCodeFromReply());
                    }
                }

                var username = await this.upper.InteractiveStringAsync(1, "User:", Interactive.Type.ECHO_ON, this.owner.host);
                await SendRequestAsync("USER", username ?? string.Empty, connection);
                continue;
            }

            // 331 asks for a password; the prompt is sent with echo off, and a null answer is sent
            // as an empty string.
            if (replyCode == 331) {
                var password = await this.upper.InteractiveStringAsync(3, "Password:", Interactive.Type.ECHO_OFF, this.owner.host);
                await SendRequestAsync("PASS", password ?? string.Empty, connection);
                continue;
            }

            // 332 asks for an account, which comes from the FTP_ACCOUNT property instead of a
            // prompt.
            if (replyCode == 332) {
                var account = this.upper.String(CommonProperty.FTP_ACCOUNT, 0);
                await SendRequestAsync("ACCT", account ?? string.Empty, connection);
                continue;
            }

            // Any other reply refuses the log-in
            break;
        }

        this.upper.LogMessage(reply ?? string.Empty);

        throw new FailException(CompletionCode.FTP_FAIL_LOGGIN_DENIED);
    }

    /// <summary>
    /// Connects and logs in lazily, only when the connection is not open yet. It then sends OPTS
    /// UTF8, TLS protection setup, STRU F and MODE S, in that order; the replies to these are read
    /// but not checked.
    /// </summary>
    public async Task ConnectAsync(Connection connection)
    {
        var restart = false;

        if (!connection.Connected) {
            await connection.ConnectAsync(this.owner.host, this.owner.port, NetworkFamilyHint.IPV_ANY, CancellationToken);
            await AuthenticateAsync(connection);
            if (this.owner.isUtf8Support) {
                await SendRequestAsync("OPTS", "UTF8 ON", connection);
                await ReceiveReplyAsync(connection);
            }
            await SetupTlsAsync(connection);
            await SendRequestAsync("STRU", "F", connection);
            await ReceiveReplyAsync(connection);
            await SendRequestAsync("MODE", "S", connection);
            await ReceiveReplyAsync(connection);
            // A new session has a fresh transfer type on the server, so restart forces TYPE to be
            // sent even when isAscii already matches.
            restart = true;
        }

        // wantAscii is fixed to false, so the TYPE sent here is always I (binary).
        var wantAscii = false;
        if ((wantAscii != isAscii) || restart) {
            isAscii = wantAscii;
            await SendRequestAsync("TYPE", wantAscii ? "A" : "I", connection);
            await ReceiveReplyAsync(connection);
        }
    }

    /// <summary>
    /// Returns a usable data connection. In passive mode the connection is already open and only
    /// the delayed TLS handshake runs, after the server has answered the transfer command. In
    /// active mode it waits for the server to connect to the listener.
    /// </summary>
    private async Task<Connection?> ConnectDataPort(Connection? dataConnection, TcpListener? listener)
    {
        if (dataConnection != null) {
            if (this.owner.isSecureData) {
                await ((TlsConnection)dataConnection).DoHandshakeAsync(upper.Cancel.Token);
            }
            return dataConnection;
        }

        // Neither a connection nor a listener means SetDataPortAsync gave nothing to connect with.
        if (listener == null) {
            throw new FailException(CompletionCode.FAIL);
        }

        using var delayCts = new CancellationTokenSource();

        // The accept stops when the user cancels or when delayCts is cancelled below; a user
        // cancel makes acceptTask the finished task, and awaiting it then raises the cancellation.
        using var linkedCts = CancellationTokenSource.CreateLinkedTokenSource(delayCts.Token, upper.Cancel.Token);
        var delayTask = Task.Delay(FTP_TIMEOUT_INTERVAL, delayCts.Token);
        var acceptTask = listener.AcceptAsync(linkedCts.Token);

        var completedTask = await Task.WhenAny(delayTask, acceptTask);
        // If the accept won, this stops the pending delay; if the delay won, it cancels the accept
        // through the linked token.
        delayCts.Cancel(); // 'completedTask' can be 'acceptTask' or 'delayTask', cancel other non completed task 

        // After 5000 ms without an incoming connection, the server most likely could not reach the
        // listener, so this is reported as active mode being denied.
        if (completedTask == delayTask) {
            this.upper.LogMessage("Data port connection timed out: active mode might be forbidden by your system");
            throw new FailException(CompletionCode.FTP_FAIL_ACTIVE_MODE_DENIED);
        }

        return await acceptTask;
    }

    /// <summary>
    /// Sets up the main control connection: connect and log in, read the home directory with PWD,
    /// switch to binary, query FEAT, then enable UTF8 and TLS protection. FEAT has to come before
    /// OPTS because ParseFeatures is what sets isUtf8Support.
    /// </summary>
    public async Task<Connection> ConnectMainAsync()
    {
        var connection = GetConnection(false);
        await connection.ConnectAsync(this.owner.host, this.owner.port, NetworkFamilyHint.IPV_ANY, CancellationToken);
        await AuthenticateAsync(connection);
        await SendRequestAsync("PWD", null, connection);
        var reply = await ReceiveReplyAsync(connection);
        // Only a 257 reply carries the quoted directory, so any other answer leaves the owner's
        // home directory unchanged.
        if (replyCode == 257) {
            ParsePath(reply);
        }

        /* Query feature list */
        await SendRequestAsync("TYPE", "I", connection);
        await ReceiveReplyAsync(connection);
        await SendRequestAsync("FEAT", null, connection);
        reply = await ReceiveReplyAsync(connection);
        ParseFeatures(reply);

        if (this.owner.isUtf8Support) {
            await SendRequestAsync("OPTS", "UTF8 ON", connection);
            await ReceiveReplyAsync(connection);
        }

        await SetupTlsAsync(connection);
        return connection;
    }

    /// <summary>
    /// After expansion, every entry sits after its parent directory, so walking the list backwards
    /// removes files and subdirectories before the directory holding them, and RMD meets empty
    /// directories. A failure on one item is stored in its result and does not stop the others.
    /// </summary>
    public async Task DeleteAsync(TransferDelete transfer, Connection? connection)
    {
        await ConnectAsync(connection!);
        await EvaluateRemoteTransferSizeAsync(transfer, connection!);

        for (int i = transfer.sourceItems.Count - 1; i >= 0; i--) {
            var item = transfer.sourceItems[i];
            if (item.isDirectory) {
                await SendRequestAsync("RMD", item.path, connection!);
                await ReceiveReplyAsync(connection!);
            }
            else {
                await SendRequestAsync("DELE", item.path, connection!);
                await ReceiveReplyAsync(connection!);
            }
            item.result = FailCodeFromReply();
            item.isCompleted = true;
        }
    }

    /// <summary>
    /// Conflict check for downloads: only a file that already exists locally is marked
    /// FAIL_FILE_DOES_EXIST; directories never conflict, and the item counts as done either way.
    /// </summary>
    private void DetectGetConflict(Transfer.Item item)
    {
        item.isCompleted = true;

        if (item.isDirectory) {
            return;
        }

        if (File.Exists(destinationPath)) {
            item.result = CompletionCode.FAIL_FILE_DOES_EXIST;
        }
    }

    /// <summary>
    /// Remote counterpart of DetectGetConflict, using the rename probe of RemoteItemExistsAsync on
    /// the destination path.
    /// </summary>
    private async Task DetectPutConflictAsync(Transfer.Item item, Connection connection)
    {
        item.isCompleted = true;

        if (item.isDirectory) {
            return;
        }

        if (await RemoteItemExistsAsync(destinationPath, connection)) {
            item.result = CompletionCode.FAIL_FILE_DOES_EXIST;
        }
    }

    /// <summary>
    /// Downloads one item into file. Returns true only when the read loop stopped because the
    /// transfer was paused; it returns false on completion, cancellation or a refused command. On
    /// restart, REST asks the server to skip item.progress bytes, the count already written to the
    /// stream.
    /// </summary>
    private async Task<bool> DownloadFileAsync(TransferResumable transfer, Transfer.Item item, Stream file, bool isRestart, Connection? connection)
    {
        if (isRestart) {
            await SendRequestAsync("REST", item.progress.ToString(), connection!);
            await ReceiveReplyAsync(connection!);
            // REST must answer 3xx (350) before RETR may follow; otherwise the item gets that
            // reply's failure code and the download ends.
            if (replyDigit != ReplyStatus.CONTINUE) {
                item.result = FailCodeFromReply();
                return false;
            }
            item.result = CompletionCode.SUCCESS;
        }

        var buffer = new WorkBuffer(this.owner.transferBufferSize);
        
        // Get data port
        var (dataConnection, listener) = await SetDataPortAsync(connection!); 

        // Stays false unless the pause flag ends the loop, and that value is the return result.
        var isPaused = false;

        await SendRequestAsync("RETR", item.path, connection!);
        await ReceiveReplyAsync(connection!);

        // A 1xx reply means the server is about to send data. Any other reply is a refusal, and
        // the unused passive connection is closed without reading.
        if (replyDigit == ReplyStatus.PARTIAL) {
            dataConnection = await ConnectDataPort(dataConnection, listener); // if 'listener' (not null) accept the incoming connection
            listener?.Close();
            do {
                // Check for cancelation
                if (transfer.cancel.IsCancellationRequested) {
                    item.result = CompletionCode.FAIL_ABORTED;
                    break;
                }

                // Read directly into buffer at available position
                buffer.Clear();
                // The buffer is cleared before each read, so buffer.Size equals exactly the bytes
                // of this read and each chunk is counted once.
                var bytesRead = await dataConnection.Stream.ReadAsync(buffer.AvailableMemory(), CancellationToken);
                if (bytesRead == 0) {
                    break;
                }

                // Commit the bytes that were read
                buffer.AvailableCommit(bytesRead);

                // Write directly from buffer
                await file.WriteAsync(buffer, CancellationToken);

                // Enqueue progress report
                transfer.progress += buffer.Size;
                // Item and transfer counters both grow by the chunk size, which keeps
                // item.progress usable as the REST offset after a pause.
                item.progress += buffer.Size;

                SignalProgress(transfer, false);
                // The pause flag is checked once per chunk, so a pause takes effect only after the
                // current chunk has been written.
                isPaused = transfer.isPaused;
            } while (!isPaused);
            dataConnection.Close();
            // Reads the server's closing reply for the transfer, whose code the callers later map
            // with FailCodeFromReply.
            await ReceiveReplyAsync(connection!);
        }
        else {
            dataConnection?.Close();
        }
        
        return isPaused;
    }

    /// <summary>
    /// Fills in directory flags, child entries and sizes, then adds up transfer.size. When
    /// resuming, the item list and sizes are left as they are.
    /// </summary>
    private async Task EvaluateRemoteTransferSizeAsync(TransferResumable transfer, Connection connection)
    {
        if (transfer.isResuming) {
            return;
        }

        var transferList = new TransferList(string.Empty, false);

        // The bound re-reads Count, so entries appended for a directory are visited later in the
        // same loop, and subdirectories expand in turn. Example: a directory a with a subdirectory
        // b and a 100-byte file c.txt gives [a, a/b, a/c.txt], then a/b is probed and its entries
        // are appended after those.
        for (int itemIndex = 0; itemIndex < transfer.sourceItems.Count; itemIndex++) {
            var item = transfer.sourceItems[itemIndex];
            // Only items whose size is unknown (0 or less) are probed; a successful CWD identifies
            // a directory, and a failed one identifies a file.
            if (item.size <= 0) {
                // If size is undefined, list directory contents
                await SendRequestAsync("CWD", item.path, connection);
                await ReceiveReplyAsync(connection);
                if (replyDigit == ReplyStatus.COMPLETED) {
                    // Is a directory
                    item.isDirectory = true;
                    transferList.SetPath(item.path, item.isDirectory);
                    await ListAsync(transferList, connection);
                    for (int i = 0; i < transferList.listItems.Count; i++) { // Insert contents after directory item
                        var listItem = transferList.listItems[i];
                        // Entries with empty names, the . and .. entries, and names containing '/'
                        // are not added.
                        if (string.IsNullOrEmpty(listItem.FileName) ||
                            listItem.FileName == "." || listItem.FileName == ".." ||
                            listItem.FileName.Contains('/')) {
                            continue;
                        }
                        Transfer.Item transferItem = new Transfer.Item {
                            nameIndex = item.nameIndex,
                            path = item.path + "/" + listItem.FileName,
                            isDirectory = listItem.IsDirectory
                        };
                        // Directory entries keep their default size, so when the loop reaches them
                        // they are probed again and expanded.
                        if (!listItem.IsDirectory) {
                            transferItem.size = listItem.Size;
                        }
                        transfer.sourceItems.Add(transferItem);
                    }
                }
                else {
                    // Is a regular file
                    item.isDirectory = false;
                    item.size = await GetRemoteFileSizeAsync(item.path, transfer, connection);
                }
            }
        }

        // Only files count towards the total, so directories add nothing to the progress
        // denominator.
        for (int i = 0; i < transfer.sourceItems.Count; i++) {
            var item = transfer.sourceItems[i];
            if (!item.isDirectory) {
                transfer.size += item.size;
            }
        }
    }

    /// <summary>
    /// Maps the latest reply to a CompletionCode. A code of 0 means no reply was parsed. 1xx and
    /// 2xx both count as success, and a 3xx reply is not listed, so it falls through to FTP_FAIL.
    /// Example: RNFR answered with 550 gives FTP_FAIL_FILE_UNAVAILABLE.
    /// </summary>
    private CompletionCode FailCodeFromReply()
    {
        if (replyCode == 0) {
            // Data connection
            return CompletionCode.SUCCESS;
        }

        if (
            replyDigit == ReplyStatus.COMPLETED ||
            replyDigit == ReplyStatus.PARTIAL
        ) {
            // OK
            return CompletionCode.SUCCESS;
        }

        if (replyCode == 421) {
            return CompletionCode.FTP_FAIL_SHUTTING_DOWN;
        }

        if (replyCode == 425) {
            return CompletionCode.FTP_FAIL_DATA_CONNECTION;
        }

        if (replyCode == 426) {
            return CompletionCode.FTP_FAIL_ABORTED;
        }

        if (replyCode == 450) {
            return CompletionCode.FTP_FAIL_FILE_UNAVAILABLE;
        }

        if (replyCode == 451) {
            return CompletionCode.FTP_FAIL_SERVER_ERROR;
        }

        if (replyCode == 452) {
            return CompletionCode.FTP_FAIL_SERVER_FULL;
        }

        if (replyCode == 500) {
            return CompletionCode.FTP_FAIL_SYNTAX_ERROR;
        }

        if (replyCode == 501) {
            return CompletionCode.FTP_FAIL_INVALID_ARG;
        }

        if (replyCode == 502) {
            return CompletionCode.FTP_FAIL_NOT_IMPLEMENTED;
        }

        if (replyCode == 503) {
            return CompletionCode.FTP_FAIL_BAD_SEQUENCE;
        }

        if (replyCode == 504) {
            return CompletionCode.FTP_FAIL_INVALID_ARG;
        }

        if (replyCode == 530) {
            return CompletionCode.FTP_FAIL_NOT_LOGGED_IN;
        }

        if (replyCode == 532) {
            return CompletionCode.FTP_FAIL_NO_ACCOUNT;
        }

        if (replyCode == 550) {
            return CompletionCode.FTP_FAIL_FILE_UNAVAILABLE;
        }

        if (replyCode == 551) {
            return CompletionCode.FTP_FAIL_ABORTED;
        }

        if (replyCode == 552) {
            return CompletionCode.FTP_FAIL_ABORTED;
        }

        if (replyCode == 554) {
            return CompletionCode.FTP_FAIL_PERMISSION_DENIED;
        }

        // Any code not listed above, including every 3xx, ends up as the generic FTP failure.
        return CompletionCode.FTP_FAIL;
    }

    /// <summary>
    /// Builds the transport chain: a TCP connection, wrapped by the proxy chosen in
    /// owner.proxyType, then wrapped in TLS when useSsl is set. For SSH, only channel 0 asking for
    /// a control connection creates the proxy and stores it on the owner; every other request
    /// reuses it, and throws if it does not exist yet.
    /// </summary>
    public Connection GetConnection(bool isData)
    {
        Connection connection = this.owner.proxyType switch {
            ProxyType.PROXY_TYPE_NONE => new TcpConnection(),
            ProxyType.PROXY_TYPE_SOCKS4 => new ProxySocks4(new TcpConnection(), this.upper, false),
            ProxyType.PROXY_TYPE_SOCKS4A => new ProxySocks4(new TcpConnection(), this.upper, true),
            ProxyType.PROXY_TYPE_SOCKS5 => new ProxySocks5(new TcpConnection(), this.upper),
            ProxyType.PROXY_TYPE_HTTP => new ProxyHttp(new TcpConnection(), this.upper),
            ProxyType.PROXY_TYPE_SSH => this.channelIndex == 0 && !isData ?
                this.owner.proxySsh = new ProxySsh(new TcpConnection(), this.upper) : 
                this.owner.proxySsh is not null ? new ProxySsh(this.owner.proxySsh) :
                throw new FailException(CompletionCode.FAIL, "FTP main channel must be created before all the others"),
            _ => throw new FailException(CompletionCode.FAIL_INVALID_ARG) 
        };

        if (this.owner.useSsl) {
            // A data connection gets TLS only when data protection is on, and its handshake waits
            // until ConnectDataPort runs it.
            if (isData) {
                // If we are encrypting data transport, data connection must start with an encrypted handshake,
                // otherwise remote server will reject it as beeing plaintext.
                if (this.owner.isSecureData) {
                    connection = new TlsConnection(connection, this.upper);
                    ((TlsConnection)connection).DelayHandshake();
                }
            }
            else {
                // Use TLS upon the control connection
                connection = new TlsConnection(connection, this.upper);

                // If we are using explicit TLS, don't start handshake yet: i.e. issue a 'AUTH TLS' command first
                if (this.owner.isExplicitSsl) {
                    ((TlsConnection)connection).DelayHandshake();
                }
            }
        }

        return connection;
    }

    /// <summary>
    /// Must run for each item before any conflict check or transfer, since those read
    /// destinationPath.
    /// </summary>
    public void MakeDestinationPath(TransferResumable transfer, Transfer.Item item, bool isRemote)
    {
        destinationPath = transfer.DestinationPath(item, isRemote);
    }

    /// <summary>
    /// Downloads every source item in list order, so directories are created locally before their
    /// files. The loop stops early on cancellation or when an ABORT answer has set transfer.result.
    /// In conflict-detection mode it only checks local files and downloads nothing.
    /// </summary>
    public async Task GetAsync(TransferGet transfer, Connection? connection)
    {
        await ConnectAsync(connection!);
        await EvaluateRemoteTransferSizeAsync(transfer, connection!);

        lastTransferProgress = Environment.TickCount;

        for (int i = 0; i < transfer.sourceItems.Count; i++) {
            if (transfer.cancel.IsCancellationRequested || transfer.result == CompletionCode.FAIL_ABORTED) {
                break;
            }
            var item = transfer.sourceItems[i];
            MakeDestinationPath(transfer, item, false);
            if (transfer.isDetectingConflict) {
                DetectGetConflict(item);
            }
            else {
                await GetFileAsync(transfer, item, connection!);
            }
            item.isCompleted = true;
        }

        SignalProgress(transfer, true);
    }

    /// <summary>
    /// Downloads one item to destinationPath. Directories are only created locally. A file is
    /// opened with overwrite allowed only when the transfer overwrites and the item's result is
    /// SUCCESS; a null stream is treated as an existing file and resolved by skip flags or by
    /// asking the user.
    /// </summary>
    private async Task GetFileAsync(TransferGet transfer, Transfer.Item item, Connection connection)
    {
        if (item.isDirectory) {
            Directory.CreateDirectory(destinationPath);
            return;
        }
        
        FileStream? file = Helper.FileNew(destinationPath, transfer.isOverwrite && item.result == CompletionCode.SUCCESS);

        if (file == null) {
            // Under skip-all, or when resuming an item whose earlier result was not SUCCESS, an
            // existing file is left untouched without asking.
            if (transfer.isSkip || (transfer.isResuming && item.result != CompletionCode.SUCCESS)) {
                item.result = CompletionCode.FAIL_FILE_DOES_EXIST;
                return;
            }

            var response = await upper.FileExistsAsync(destinationPath);
            switch (response) {
                case FileExistsResponse.FILE_EXISTS_OVERWRITE:
                    // noop
                    break;

                case FileExistsResponse.FILE_EXISTS_SKIP_ALL:
                    transfer.isSkip = true;
                    item.result = CompletionCode.FAIL_FILE_DOES_EXIST;
                    return;

                case FileExistsResponse.FILE_EXISTS_SKIP:
                    item.result = CompletionCode.FAIL_FILE_DOES_EXIST;
                    return;

                case FileExistsResponse.FILE_EXISTS_ABORT:
                    item.result = CompletionCode.FAIL_FILE_DOES_EXIST;
                    transfer.result = CompletionCode.FAIL_ABORTED;
                    return;

                case FileExistsResponse.FILE_EXISTS_OVERWRITE_ALL:
                    transfer.isOverwrite = true;
                    break;

                default:
                    item.result = CompletionCode.FAIL_ABORTED;
                    transfer.result = CompletionCode.FAIL_INVALID_ARG;
                    return;
            }

            // Once the user has chosen to overwrite, the file is opened again with overwrite
            // forced, and failing a second time is fatal.
            file = Helper.FileNew(destinationPath, true);
            if (file == null) {
                throw new FailException(CompletionCode.FAIL);
            }
        }

        using FileStream openFile = file;
        // The first download starts from offset 0; each later pass after a pause sends REST.
        var isRestart = false;
        // DownloadFileAsync returns true only on pause, so the loop waits here until the pause
        // ends and then resumes with isRestart set.
        while (!transfer.cancel.IsCancellationRequested) {
            if (!await DownloadFileAsync(transfer, item, file, isRestart, connection)) {
                break;
            }
            //Restart
            while (transfer.isPaused) {
                await Task.Delay(500); //Waste time while paused
            }
            lastActivity = Environment.TickCount; //We are active: bump inactivity timer
            isRestart = true;
        }

        // A result already set during the download (abort, REST failure) is kept; otherwise the
        // item gets the mapped closing reply.
        if (item.result == 0) {
            item.result = FailCodeFromReply();
        }

        file.Close();
    }

    /// <summary>
    /// Finds a remote file's size: with SIZE support, it takes the number from a 2xx reply (for
    /// example "213 1234" gives 1234). Otherwise it lists the path and uses the size only when
    /// exactly one entry comes back. It returns 0 when the size stays unknown.
    /// </summary>
    private async Task<long> GetRemoteFileSizeAsync(string path, TransferResumable transfer, Connection connection)
    {
        long size = 0;

        if (this.owner.isSizeSupport) {
            await SendRequestAsync("SIZE", path, connection);
            string? reply = await ReceiveReplyAsync(connection);
            Match m = Regex.Match(reply!, "^2\\d\\d\\s+(\\d+)");
            if (m.Success) {
                size = long.Parse(m.Groups[1].Value);
            }
        }
        else {
            var transferList = new TransferList(path, false);
            // The LIST fallback goes through ListAsync, which opens its own data connection and
            // overwrites the reply fields.
            await ListAsync(transferList, connection);
            if (transferList.listItems.Count == 1) {
                size = transferList.listItems[0].Size;
            }
        }

        return size;
    }

    /// <summary>
    /// Checks the session by connecting and probing destPath with the rename probe; the result is
    /// the mapped code of the last reply of that probe.
    /// </summary>
    public async Task IsConnectedAsync(TransferIsConnected transfer, Connection connection)
    {
        await ConnectAsync(connection);
        await RemoteItemExistsAsync(transfer.destPath, connection);
        transfer.result = FailCodeFromReply();
    }

    /// <summary>
    /// Runs LIST on destPath through a fresh data connection, collects the whole listing, then
    /// parses it only when the final reply is 2xx; otherwise the transfer gets the mapped failure
    /// code.
    /// </summary>
    public async Task ListAsync(TransferList transfer, Connection connection)
    {
        // Unlike the download buffer this one is never cleared, so every read appends and the
        // whole listing is parsed at once.
        WorkBuffer listData = new WorkBuffer(100);

        await ConnectAsync(connection);

        var (dataConnection, listener) = await SetDataPortAsync(connection);

        await SendRequestAsync("LIST", transfer.destPath, connection);
        await ReceiveReplyAsync(connection);

        // A 1xx reply means listing data follows. If LIST is refused at once, the check further
        // down sees that refusal: for example 550 gives FTP_FAIL_FILE_UNAVAILABLE and nothing is
        // parsed.
        if (replyDigit == ReplyStatus.PARTIAL) {
            dataConnection = await ConnectDataPort(dataConnection, listener); // if 'listener' (not null) accept the incoming connection
            listener?.Close();
            while (true) {
                var bytesRead = await dataConnection.Stream.ReadAsync(listData.AvailableMemory(), CancellationToken);
                if (bytesRead == 0) {
                    break;
                }

                listData.AvailableCommit(bytesRead);
            }

            dataConnection.Close();
            // The closing reply (usually 226) replaces the 1xx one, so the 2xx check below tests
            // how the transfer ended.
            await ReceiveReplyAsync(connection!);
        }
        else {
            dataConnection?.Close();
        }

        if (replyDigit == ReplyStatus.COMPLETED) {
            ListParser.GetListItems(listData.Span, transfer.listItems);
        }
        else {
            transfer.result = FailCodeFromReply();
        }
    }

    /// <summary>
    /// Downloads the single source item into transfer.stream with the same pause and restart loop
    /// as file downloads, then fills transfer.result from the last reply only if nothing set it
    /// earlier.
    /// </summary>
    public async Task MemGetAsync(TransferMemGet transfer, Connection connection)
    {
        await ConnectAsync(connection);

        lastTransferProgress = Environment.TickCount;

        var isRestart = false;

        while (true) {
            if (!await DownloadFileAsync(transfer, transfer.sourceItems[0], transfer.stream, isRestart, connection)) {
                break;
            }
            // Restart
            while (transfer.isPaused) {
                await Task.Delay(500); //Waste time while paused
            }
            lastActivity = Environment.TickCount; //We are active: bump inactivity timer
            isRestart = true;
        }

        transfer.sourceItems[0].isCompleted = true;

        if (transfer.result == 0) {
            transfer.result = FailCodeFromReply();
        }

        SignalProgress(transfer, true);
    }

    /// <summary>
    /// Uploads transfer.buffer to destPath through a MemoryStream, so UploadFileAsync can seek it
    /// on restart. destinationPath is set here because STOR and the restart size probe read it.
    /// </summary>
    public async Task MemPutAsync(TransferMemPut transfer, Connection connection)
    {
        await ConnectAsync(connection);

        lastTransferProgress = Environment.TickCount;

        var isRestart = false;
        var mem = new MemoryStream(transfer.buffer);
        destinationPath = transfer.destPath;

        while (true) {
            if (!await UploadFileAsync(transfer, transfer.sourceItems[0], mem, isRestart, connection)) {
                break;
            }
            // Restart
            while (transfer.isPaused) {
                await Task.Delay(500); // Waste time while paused
            }
            lastActivity = Environment.TickCount; // We are active: bump inactivity timer
            isRestart = true;
        }

        transfer.sourceItems[0].isCompleted = true;

        if (transfer.result == 0) {
            transfer.result = FailCodeFromReply();
        }

        SignalProgress(transfer, true);
    }

    private async Task<CompletionCode> MkdAsync(string path, Connection connection)
    {
        await SendRequestAsync("MKD", path, connection);
        await ReceiveReplyAsync(connection);

        return FailCodeFromReply();
    }

    /// <summary>
    /// Moves items on the server. The first pass creates destination directories with MKD and
    /// renames files with RNFR/RNTO. Expansion puts each directory before its contents, so the
    /// target directory exists before its files arrive. The second pass removes the emptied source
    /// directories.
    /// </summary>
    public async Task MoveAsync(TransferMove transfer, Connection connection)
    {
        await ConnectAsync(connection);
        await EvaluateRemoteTransferSizeAsync(transfer, connection);

        lastTransferProgress = Environment.TickCount;

        for (int i = 0; i < transfer.sourceItems.Count; i++) {
            var item = transfer.sourceItems[i];
            MakeDestinationPath(transfer, item, true);
            if (transfer.isDetectingConflict) {
                await DetectPutConflictAsync(item, connection);
            }
            else if (item.isDirectory) {
                item.result = await MkdAsync(destinationPath, connection);
            }
            else if (!transfer.isResuming || item.result == CompletionCode.SUCCESS) {
                await SendRequestAsync("RNFR", item.path, connection);
                await ReceiveReplyAsync(connection);
                // RNTO is sent only after 350; otherwise the item's result is the RNFR refusal.
                if (replyDigit == ReplyStatus.CONTINUE) {
                    await SendRequestAsync("RNTO", destinationPath, connection);
                    await ReceiveReplyAsync(connection);
                }
                item.result = FailCodeFromReply();
            }
        }

        // Conflict detection ends after the first pass, so no source directory is removed.
        if (transfer.isDetectingConflict) {
            return;
        }

        // Reversing puts deeper directories before their parents, so each RMD meets an already
        // emptied directory; the RMD result replaces the MKD result stored for that directory.
        transfer.sourceItems.Reverse();

        for (int i = 0; i < transfer.sourceItems.Count; i++) {
            var item = transfer.sourceItems[i];

            if (item.isDirectory) {
                await SendRequestAsync("RMD", item.path, connection);
                await ReceiveReplyAsync(connection);
                item.result = FailCodeFromReply();
            }
            item.isCompleted = true;
        }

        SignalProgress(transfer, true);
        // Reversing again restores the original item order for the caller.
        transfer.sourceItems.Reverse();
    }

    /// <summary>
    /// Runs the handshake that GetConnection delayed for explicit TLS; a connection without TLS is
    /// left as it is.
    /// </summary>
    private async Task NegotiateSslAsync(Connection connection)
    {
        if (connection is TlsConnection tls)
            await tls.DoHandshakeAsync(this.CancellationToken);
    }   

    public async Task NewDirAsync(TransferNewDir transfer, Connection connection)
    {
        await ConnectAsync(connection);
        transfer.result = await MkdAsync(transfer.destPath, connection);
    }

    /// <summary>
    /// Reads a multi-line FEAT reply such as "211-Features", " UTF8", " SIZE", "211 End" and sets
    /// the owner flags for the features found. A space or CR as the fourth character marks a
    /// single-line reply with no feature list. The flags are only ever set to true here, never
    /// cleared.
    /// </summary>
    private void ParseFeatures(string reply)
    {
        if (reply.Length < 6 || reply[3] == ' ' || reply[3] == '\r') {
            return; // malformed response (not enough or no feature)
        }
        var lines = reply.Split("\r\n");
        foreach (var line in lines) {
            if (Regex.Match(line, "^\\s*UTF8\\s*$").Success) {
                this.owner.isUtf8Support = true;
            }
            else if (Regex.Match(line, "^\\s*SIZE\\s*$").Success) {
                this.owner.isSizeSupport = true;
            }
        }
    }

    /// <summary>
    /// Takes the quoted directory from a 257 reply: "257 "/pub" is current directory" gives /pub.
    /// The greedy group runs to the last quote, and each backslash-quote pair inside becomes a
    /// plain quote.
    /// </summary>
    private void ParsePath(string reply)
    {
        Match m = Regex.Match(reply, "^257\\s+\\\"(.*)\\\"(?:\\s.*)?$");
        if (!m.Success) {
            this.upper.LogMessage("Unable to get working directory (bad reply)");
            return;
        }

        string path = m.Groups[1].Value;
        this.owner.homeDir = path.Replace("\\\"", "\"");
    }

    /// <summary>
    /// Uploads every source item. ConnectAsync is started before transfer.Evaluate() runs and
    /// awaited after it, so local evaluation can overlap the connect. In conflict-detection mode it
    /// only probes destinations and sends no final progress report.
    /// </summary>
    public async Task PutAsync(TransferPut transfer, Connection connection)
    {
        var connectTask = ConnectAsync(connection);

        transfer.Evaluate();

        await connectTask;

        lastTransferProgress = Environment.TickCount;

        for (int index = 0; index < transfer.sourceItems.Count; ++index) {
            // An ABORT answer inside PutFileAsync sets transfer.result, which stops the remaining
            // items here.
            if (transfer.cancel.IsCancellationRequested || transfer.result == CompletionCode.FAIL_ABORTED) {
                break;
            }
            var item = transfer.sourceItems[index];
            MakeDestinationPath(transfer, item, true);
            if (transfer.isDetectingConflict) {
                await DetectPutConflictAsync(item, connection);
            }
            else {
                await PutFileAsync(transfer, item, connection);
            }
            item.isCompleted = true;
        }

        if (!transfer.isDetectingConflict) {
            SignalProgress(transfer, true);
        }
    }

    /// <summary>
    /// Uploads one item to destinationPath. A directory only gets MKD, whose result is ignored. A
    /// file resumed with a non-SUCCESS result is skipped. Existence is checked only on a fresh
    /// transfer without overwrite, and the answer then comes from the skip flag or the user.
    /// </summary>
    private async Task PutFileAsync(TransferPut transfer, Transfer.Item item, Connection connection)
    {
        if (item.isDirectory) {
            await MkdAsync(destinationPath, connection); // a folder that exists is used
            return;
        }
        
        if (transfer.isResuming && item.result != CompletionCode.SUCCESS) {
            return; // skipped when the transfer was resumed
        }

        if (!transfer.isResuming && !transfer.isOverwrite) {
            if (await RemoteItemExistsAsync(destinationPath, connection)) {
                if (transfer.isSkip) {
                    item.result = CompletionCode.FAIL_FILE_DOES_EXIST;
                    return;
                }

                var response = await upper.FileExistsAsync(destinationPath);
                switch (response) {
                    case FileExistsResponse.FILE_EXISTS_OVERWRITE:
                        // noop, continue transferring
                        break;

                    case FileExistsResponse.FILE_EXISTS_OVERWRITE_ALL:
                        transfer.isOverwrite = true;
                        break;

                    case FileExistsResponse.FILE_EXISTS_SKIP_ALL:
                        transfer.isSkip = true;
                        item.result = CompletionCode.FAIL_FILE_DOES_EXIST;
                        return;

                    case FileExistsResponse.FILE_EXISTS_SKIP:
                        item.result = CompletionCode.FAIL_FILE_DOES_EXIST;
                        return;

                    case FileExistsResponse.FILE_EXISTS_ABORT:
                        item.result = CompletionCode.FAIL_FILE_DOES_EXIST;
                        transfer.result = CompletionCode.FAIL_ABORTED;
                        return;

                    default:
                        item.result = CompletionCode.FAIL_ABORTED;
                        transfer.result = CompletionCode.FAIL_INVALID_ARG;
                        return;
                }
            }
        }

        // The local file is opened for the whole restart loop, so each pass reads from the same
        // stream; UploadFileAsync seeks it on restart.
        using (var file = File.OpenRead(item.path)) {
            var isRestart = false;
            while (!transfer.cancel.IsCancellationRequested) {
                if (!await UploadFileAsync(transfer, item, file, isRestart, connection)) {
                    break;
                }
                //Restart
                while (transfer.isPaused) {
                    await Task.Delay(500); //Waste time while paused
                }
                lastActivity = Environment.TickCount; //We are active: bump inactivity timer
                isRestart = true;
            }

            // As in downloads, a result set during the upload wins over the closing reply.
            if (item.result == 0) {
                item.result = FailCodeFromReply();
            }
        }
    }

    private IPEndPoint ReadPasvReply(string reply)
    {
        var match = Regex.Match(reply, "^2\\d\\d.*?\\((\\d+),(\\d+),(\\d+),(\\d+),(\\d+),(\\d+)\\)");
        if (match.Success) {
            var a1 = int.Parse(match.Groups[1].Value);
            var a2 = int.Parse(match.Groups[2].Value);
            var a3 = int.Parse(match.Groups[3].Value);
            var a4 = int.Parse(match.Groups[4].Value);
            var portHigh = int.Parse(match.Groups[5].Value);
            var portLow = int.Parse(match.Groups[6].Value);
            var port = (portHigh << 8) + portLow;

            return new IPEndPoint((uint)(a1 | (a2 << 8) | (a3 << 16) | (a4 << 24)), port);
        }

        throw new FailException(CompletionCode.FTP_FAIL_BAD_REPLY, "Incorrect PASV reply");
    }

    /// <summary>
    /// Returns the text of the next complete reply, without its final CRLF; a multi-line reply
    /// keeps its inner CRLFs. Bytes already buffered are checked first, because an earlier read may
    /// have pulled in this reply too. It reads again only until a full reply is present, and a read
    /// of zero bytes means the server closed the connection.
    /// </summary>
    public async Task<string?> ReceiveReplyAsync(Connection connection)
    {
        // Reset first, so a reply parsed earlier cannot be mistaken for this one.
        replyLength = 0;
        replyCode = 0;
        replyDigit = 0;

        SearchReplyEnd();

        if (replyLength == 0) {
            while (true) {
                var readBytes = await connection.Stream.ReadAsync(replyBuffer.AvailableMemory());
                if (readBytes <= 0) {
                    throw new FailException(CompletionCode.FAIL_CONNECTION_RESET, "The server closed the connection");
                }

                replyBuffer.AvailableCommit(readBytes);
                SearchReplyEnd();

                if (replyLength > 0) {
                    break;
                }
            }
        }

        // Drops the trailing CRLF. Example: a buffer holding "150 Opening\r\n226 Done\r\n" returns
        // "150 Opening" and keeps "226 Done\r\n" for the next call, which then needs no read.
        var result = Encoding.UTF8.GetString(replyBuffer.AsSpan(0, replyLength - 2));

        replyBuffer.Delete(0, replyLength);

        if (owner.logCommandReply && replyLength > 0) {
            upper.LogReply($"{channelIndex}) {result}");
        }

        return result;
    }

    /// <summary>
    /// Checks whether path exists by renaming it to itself: RNFR answers 350 only for an existing
    /// item, and the RNTO to the same name completes the sequence. The reply fields are left from
    /// the last command, which IsConnectedAsync maps.
    /// </summary>
    private async Task<bool> RemoteItemExistsAsync(string path, Connection connection)
    {
        await SendRequestAsync("RNFR", path, connection);
        await ReceiveReplyAsync(connection);
        if (replyDigit == ReplyStatus.CONTINUE) {
            await SendRequestAsync("RNTO", path, connection);
            await ReceiveReplyAsync(connection);
            return true;
        }

        return false;
    }

    /// <summary>
    /// Renames the single source item to destPath on the connection as given, without calling
    /// ConnectAsync first. The conflict check runs only when neither overwriting nor resuming; in
    /// conflict-detection mode it only records the conflict.
    /// </summary>
    public async Task RenameAsync(TransferRename transfer, Connection connection)
    {
        if (!transfer.isOverwrite && !transfer.isResuming) {
            if (await RemoteItemExistsAsync(transfer.destPath, connection)) {
                if (transfer.isDetectingConflict) {
                    transfer.result = CompletionCode.FAIL_FILE_DOES_EXIST;
                    transfer.sourceItems[0].result = CompletionCode.FAIL_FILE_DOES_EXIST;
                } else {
                    var response = await upper.FileExistsAsync(transfer.destPath);
                    switch (response) {
                        case FileExistsResponse.FILE_EXISTS_OVERWRITE:
                        case FileExistsResponse.FILE_EXISTS_OVERWRITE_ALL:
                            // noop, continue transferring
                            break;

                        case FileExistsResponse.FILE_EXISTS_SKIP_ALL:
                        case FileExistsResponse.FILE_EXISTS_SKIP:
                        case FileExistsResponse.FILE_EXISTS_ABORT:
                            transfer.result = CompletionCode.FAIL_FILE_DOES_EXIST;
                            transfer.sourceItems[0].result = CompletionCode.FAIL_FILE_DOES_EXIST;
                            break;
                     
                        default:
                            transfer.result = CompletionCode.FAIL_INVALID_ARG;
                            break;
                    }
                }
            }
        }
        // The rename runs only while transfer.result is still 0; the skip, abort and default
        // branches above have set it to a failure code.
        if (transfer.result == 0) {
            await SendRequestAsync("RNFR", transfer.sourceItems[0].path, connection);
            await ReceiveReplyAsync(connection);
            // Only after RNFR answers 350 is RNTO sent; the final result maps whichever of the two
            // replies came last.
            if (replyDigit == ReplyStatus.CONTINUE) {
                await SendRequestAsync("RNTO", transfer.destPath, connection);
                await ReceiveReplyAsync(connection);
            }
            transfer.result = FailCodeFromReply();
            transfer.sourceItems[0].isCompleted = true;
        }
    }

    /// <summary>
    /// Looks in replyBuffer for one complete reply and sets replyLength to its end, or leaves it 0
    /// while the reply is incomplete. A reply ends with a CRLF-terminated line starting with three
    /// digits and a space; lines like "211-..." continue it. Example: "211-Features\r\n SIZE\r\n211
    /// End\r\n" ends at the last LF, index 29, so replyLength is 30.
    /// </summary>
    private void SearchReplyEnd()
    {
        const int digitCountCode = 3;
        byte[] CRLF = { 0x0d, 0x0a };
        byte[] SPACE = { 0x20 };

        int off = 0;

        var span = replyBuffer.Span;

        if (span.Length < digitCountCode) {
            return;
        }

        // The first three bytes must be digits or the reply is rejected; code and status are taken
        // from the buffer start on every scan, even before the reply is complete.
        if (char.IsDigit((char)span[0]) && char.IsDigit((char)span[1]) && char.IsDigit((char)span[2])) {
            replyCode = (int)span.GetNumeric();
            replyDigit = (ReplyStatus)span[0];
        }
        else {
            throw new FailException(CompletionCode.FTP_FAIL_BAD_REPLY);
        }

        for (int i = digitCountCode; i < span.Length; i++) {
            // Each CRLF ends a line; off then moves to the start of the next line, so only line
            // starts are tested for the final-line form.
            if (span[i - 1] == CRLF[0] && span[i] == CRLF[1]) {
                var line = span.Slice(off, span.Length - off);

                var textCode = char.IsDigit((char)line[0]) &&
                    char.IsDigit((char)line[1]) &&
                    char.IsDigit((char)line[2]) &&
                    line[3] == SPACE[0];

                if (textCode) {
                    this.replyLength = i + 1;
                    return;
                }
                else {
                    off = i + 1;
                }
            }
        }
    }

    /// <summary>
    /// Sends one command as opcode, a space, the argument and CRLF, in UTF-8. The space is always
    /// written, so a command without an argument goes out as for example "PWD " plus CRLF. Logging
    /// hides the password of PASS.
    /// </summary>
    public async Task SendRequestAsync(string opcode, string? arg, Connection connection)
    {
        var buffer = new WorkBuffer(100);

        buffer.AppendUtf8(opcode);
        buffer.AppendUtf8(" ");
        buffer.AppendUtf8(arg ?? string.Empty);
        buffer.AppendUtf8("\r\n");

        if (owner.logCommandReply) {
            if (opcode == "PASS") {
                upper.LogCommand(channelIndex + " PASS ****");
            } else {
                upper.LogCommand(channelIndex + " " + opcode + " " + arg);
            }
        }

        await connection.Stream.WriteAsync(buffer.Memory);
    }

    /// <summary>
    /// Prepares the data channel for the next transfer command and returns exactly one non-null
    /// element. In passive mode it returns an already connected data connection. In active mode it
    /// returns a listener bound to the control connection's local address on a port chosen by the
    /// system, already announced to the server.
    /// </summary>
    public async Task<(Connection?, TcpListener?)> SetDataPortAsync(Connection connection)
    {
        if (owner.isPassive) { // data transfer, entering passive mode
            var dataConnection = await SetDataPortPassiveAsync(connection);

            return (dataConnection, null);
        }
        else { // client on active mode, we provide the IP adress
            var endPoint = connection.GetSocket()?.LocalEndPoint;

            if (endPoint == null || endPoint is not IPEndPoint ipEndPoint) {
                throw new FailException(CompletionCode.FAIL, "Error getting self address");
            }

            var dataListener = new TcpListener();
            IPEndPoint localEndPoint = new IPEndPoint(ipEndPoint.Address, 0); // select first available port
            dataListener.Listen(localEndPoint);

            await SetDataPortActiveAsync(connection, dataListener);

            return (null, dataListener);
        }
    }

    public async Task SetDataPortActiveAsync(Connection connection, TcpListener dataListener)
    {
        var localEndPoint = dataListener.GetSocket()?.LocalEndPoint; // get data listener endpoint
        if (localEndPoint == null) {
            throw new Exception("Error getting listener endpoint");
        }

        var ipEndPoint1 = (IPEndPoint)localEndPoint;

        if (this.owner.isEprtDisabled) {
            // old deprecated, IPv4 only protocol
            if (ipEndPoint1.AddressFamily != AddressFamily.InterNetwork) {
                dataListener.Close();
                this.upper.LogMessage("Server requires IPv4, but connection is IPv6");
                throw new FailException(CompletionCode.FAIL);
            }

            byte[] bytes = ipEndPoint1.Address.GetAddressBytes();

            // PORT splits the port into two bytes: 50000 becomes 195 (50000 >> 8) and 80 (50000 &
            // 0xFF), since 195 * 256 + 80 = 50000.
            string arg = $"{bytes[0]},{bytes[1]},{bytes[2]},{bytes[3]},{ipEndPoint1.Port >> 8},{ipEndPoint1.Port & 0xFF}";
            try {
                await SendRequestAsync("PORT", arg, connection);
                await ReceiveReplyAsync(connection);
            }
            catch (IOException) {
                upper.LogMessage("Lost connection on PORT request: active mode might be forbidden by your system");
                throw new FailException(CompletionCode.FTP_FAIL_ACTIVE_MODE_DENIED);
            }

            // A refused PORT closes the listener and fails with the reply's mapped code; there is
            // no further fallback.
            if (replyDigit != ReplyStatus.COMPLETED) {
                dataListener.Close();
                throw new FailException(FailCodeFromReply());
            }
        }
        else {
            var eprtAddress = $"|{(ipEndPoint1.AddressFamily == AddressFamily.InterNetwork ? 1 : 2)}" +
                $"|{ipEndPoint1.Address}|{ipEndPoint1.Port}|";

            try {
                await SendRequestAsync("EPRT", eprtAddress, connection);
                await ReceiveReplyAsync(connection);
            }
            catch (IOException) {
                upper.LogMessage("Lost connection on EPRT request: active mode might be forbidden by your system");
                throw new FailException(CompletionCode.FTP_FAIL_ACTIVE_MODE_DENIED);
            }

            if (replyDigit != ReplyStatus.COMPLETED) {
                this.owner.isEprtDisabled = true;
                await SetDataPortActiveAsync(connection, dataListener);
            }
        }
    }

    /// <summary>
    /// Opens a passive data connection. EPSV is tried first: "229 Entering Extended Passive Mode
    /// (|||6446|)" gives port 6446, and the regex demands the same delimiter three times before the
    /// port and once after it. If the server refuses EPSV, EPSV is disabled on the owner and the
    /// call repeats with PASV.
    /// </summary>
    public async Task<Connection> SetDataPortPassiveAsync(Connection connection)
    {
        var port = 0;
        EndPoint? endPoint;

        if (this.owner.isEpsvDisabled) {
            await SendRequestAsync("PASV", null, connection);
            string? reply = await ReceiveReplyAsync(connection);
            if (replyDigit != ReplyStatus.COMPLETED) {
                throw new FailException(CompletionCode.FAIL);
            }

            // A PASV reply shorter than 17 bytes cannot hold the parenthesised address, so it is
            // rejected before parsing.
            if (replyLength < 17) {
                throw new FailException(CompletionCode.FTP_FAIL_BAD_REPLY);
            }

            endPoint = ReadPasvReply(reply!);
        }
        else {
            await SendRequestAsync("EPSV", null, connection);
            string? reply = await ReceiveReplyAsync(connection);
            if (replyDigit != ReplyStatus.COMPLETED) {
                this.owner.isEpsvDisabled = true;
                return await SetDataPortPassiveAsync(connection);
            }

            Match m = Regex.Match(reply!, "^2\\d\\d.*?\\((.)\\1\\1(\\d+)\\1\\)");
            if (!m.Success) {
                throw new FailException(CompletionCode.FTP_FAIL_BAD_REPLY);
            }

            port = int.Parse(m!.Groups[2].Value);
            // EPSV carries only a port, so the host is the control connection's peer; when that
            // endpoint is null, the owner's host name is used below.
            endPoint = connection.GetPeerEndpoint();
        }

        // The data connection follows the same proxy and TLS rules as the control connection, with
        // its TLS handshake delayed until ConnectDataPort runs it.
        var dataConnection = GetConnection(true);

        if (endPoint == null) {
            await dataConnection.ConnectAsync(this.owner.host, port, NetworkFamilyHint.IPV_ANY, CancellationToken);
        }
        else {
            if (endPoint is IPEndPoint ipEndPoint1) {
                ipEndPoint1.Port = port;
                await dataConnection.ConnectAsync(ipEndPoint1, CancellationToken);
            }
            else {
                throw new FailException(CompletionCode.FAIL, "Unsupported EndPoint type");
            }
        }

        return dataConnection;
    }

    /// <summary>
    /// Sets data and control protection after log-in, only when TLS is in use. PBSZ 0 comes before
    /// PROT, as FTP over TLS expects, and its reply is not checked. If the server refuses the
    /// requested PROT level, isSecureData is flipped to the other level for the rest of the
    /// session.
    /// </summary>
    private async Task SetupTlsAsync(Connection connection)
    {
        if (!this.owner.useSsl)
            return;

        await SendRequestAsync("PBSZ", "0", connection);
        await ReceiveReplyAsync(connection);
        await SendRequestAsync("PROT", this.owner.isSecureData ? "P" : "C", connection);
        await ReceiveReplyAsync(connection);
        if (replyDigit != ReplyStatus.COMPLETED) {
            if (this.owner.isSecureData) {
                this.upper.LogMessage("The server does not support encrypted data transfers");
                this.owner.isSecureData = false;
            }
            else {
                this.upper.LogMessage("The server requires encrypted data transfers");
                this.owner.isSecureData = true;
            }
        }

        // When the control channel should not stay encrypted, CCC asks to drop TLS on it; a
        // refusal sets isControlSecure so later calls do not ask again.
        if (!this.owner.isControlSecure) {
            await SendRequestAsync("CCC", null, connection);
            await ReceiveReplyAsync(connection);
            if (replyDigit != ReplyStatus.COMPLETED) {
                this.owner.isControlSecure = true;
                this.upper.LogMessage("The server requires encrypted control channel");
            }
        }
    }

    /// <summary>
    /// Limits progress reports to one per 250 ms, unless isLast forces one. Example: last report at
    /// tick 1000, a call at 1200 is skipped, and one at 1251 is sent. The int subtraction stays
    /// correct across TickCount wraparound in the default unchecked context.
    /// </summary>
    private void SignalProgress(TransferResumable transfer, bool isLast)
    {
        var now = Environment.TickCount;
        if ((now - lastTransferProgress > PROGRESS_INTERVAL) || isLast) {
            upper.SendProgress(transfer, transfer.progress, transfer.size, isLast);
            lastTransferProgress = now;
        }
    }

    /// <summary>
    /// Uploads one item from file to destinationPath with STOR, and returns true only when paused.
    /// On restart it asks how many bytes the server holds and sends REST with that offset. It
    /// aligns progress with AdjustProgress and seeks the local stream to the same offset. Example:
    /// paused with 3000 bytes counted but 2800 stored means progress drops by 200 and reading
    /// resumes at byte 2800.
    /// </summary>
    private async Task<bool> UploadFileAsync(TransferResumable transfer, Transfer.Item item, Stream file, bool isRestart, Connection connection)
    {
        long restartIndex = 0L;

        if (isRestart) {
            restartIndex = await GetRemoteFileSizeAsync(destinationPath, transfer, connection);
            await SendRequestAsync("REST", restartIndex.ToString(), connection);
            await ReceiveReplyAsync(connection);
            // REST must answer 3xx; otherwise the item fails with that reply's code and nothing is
            // sent.
            if (replyDigit != ReplyStatus.CONTINUE) {
                item.result = FailCodeFromReply();
                return false;
            }

            AdjustProgress(transfer, item, restartIndex);
            item.result = CompletionCode.SUCCESS;
        }

        var (dataConnection, listener) = await SetDataPortAsync(connection);

        await SendRequestAsync("STOR", destinationPath, connection);
        await ReceiveReplyAsync(connection);

        var isPaused = false;

        // Only a 1xx reply to STOR opens the data transfer; a refusal closes the unused passive
        // connection.
        if (replyDigit == ReplyStatus.PARTIAL) {
            dataConnection = await ConnectDataPort(dataConnection, listener); // if 'listener' (not null) accept the incoming connection
            listener?.Close();

            // Create WorkBuffer for reading
            var buffer = new WorkBuffer(this.owner.transferBufferSize);
                
            // The seek happens only after the server has accepted STOR, so the local position
            // matches the REST offset the server agreed to.
            if (isRestart) {
                file.Seek(restartIndex, SeekOrigin.Begin);
            }

            do {
                // Check for cancelation
                if (transfer.cancel.IsCancellationRequested) {
                    item.result = CompletionCode.FAIL_ABORTED;
                    break;
                }

                // Read directly into buffer at available position
                var bytesRead = await file.ReadAsync(buffer.AvailableMemory(), CancellationToken);
                if (bytesRead == 0) {
                    break;
                }

                // Commit the bytes that were read
                buffer.AvailableCommit(bytesRead);

                // Write directly from buffer without extraction
                await dataConnection.Stream.WriteAsync(buffer, CancellationToken);

                // Enqueue progress report
                item.progress += buffer.Size;
                // The counters grow by the bytes just sent, before the buffer is cleared for the
                // next read.
                transfer.progress += buffer.Size;

                // Clear buffer for next iteration only
                buffer.Clear();

                SignalProgress(transfer, false);
                isPaused = transfer.isPaused;
            } while (!isPaused);
            // Signals end of data before closing, so the server can tell the upload is finished;
            // the closing reply is read afterwards.
            await dataConnection.SendEofAsync(CancellationToken);
            dataConnection.Close();
            await ReceiveReplyAsync(connection);
        }
        else {
            dataConnection?.Close();
        }

        return isPaused;
    }
}
